/*
 * Prepares AP sheet master and detail entities from DTOs and runs follow-up steps after the sheet
 * is saved. Before a new or updated save, each detail row's sub_amt is recomputed as valid_price
 * times real_qty, and then the base hook runs. The Create methods map DTO fields onto entities,
 * and the two selector lists tell the base class which columns an update writes. After either
 * save, bundled items on the sheet trigger a stored procedure. An auto-process step follows when
 * the Open_Auto_Process setting is "1", then the base after-save hook runs, and the first false
 * result ends the chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        #region 保存
        /// <summary>
        /// Overwrites whatever sub_amt CreateDetail copied from the DTO, so the stored amount
        /// always follows price and quantity; for example, valid_price 12.5 and real_qty 4 give 50,
        /// and a null price or quantity counts as 0, giving 0.
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            //每行金额=数量*单价
            foreach (var detail in details)
            {
                //每行折后金额
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            // The base hook runs only after the amounts are set, so it sees the recomputed values.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty lists so the loops below can run, and these
            // replacements are what the base hook receives; deletedDetails and details are passed
            // on as received.
            if (addedDetails == null) addedDetails = new List<t_im_sheet_detail>();
            if (updatedDetails == null) updatedDetails = new List<t_im_sheet_detail>();
            //每行金额=数量*单价
            foreach (var detail in details)
            {
                //每行折后金额
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }

            // Added and updated rows get the same recalculation as details, so every list handed
            // to the base carries current amounts whichever list a row arrives in.
            foreach (var detail in addedDetails)
            {
                //每行折后金额
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }

            foreach (var detail in updatedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            //调用基类BeforeUpdateSave
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }
        #endregion

        #region 需要重写的虚方法

        /// <summary>
        /// 用DTO数据实体创建一个新的master
        /// </summary>
        /// <param name="dto"></param>
        /// <remarks>
        /// 说明：确保数据的逻辑性
        /// </remarks>
        /// <returns></returns>
        protected override t_im_sheet_master CreateNewMaster(APMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master, and no sheet number is drawn.
            if (dto == null) return null;
            t_im_sheet_master t = new t_im_sheet_master();
            t.branch_no = dto.branch_no;
            t.order_man = dto.order_man;
            t.memo = dto.memo;
            t.supcust_no = dto.sup_no;
            // Keeps only the first four characters, so "0012A3" becomes "0012"; d_branch_no must
            // be non-null and at least four characters long, otherwise Substring throws.
            t.d_branch_no = dto.d_branch_no.Substring(0, 4);//取专卖店前4位
            t.oper_date = DateTime.Now;
            t.oper_id = operId;
            t.time_stamp = dto.time_stamp;
            // A missing flag defaults to "0".
            t.other_appr_flag = dto.other_appr_flag ?? "0";
            t.other_appr_date = dto.other_appr_date;
            t.area_appr_flag = dto.area_appr_flag;
            t.area_appr_date = dto.area_appr_date;
            // The number is drawn with prefix "AP" for the caller's branchNo, not dto.branch_no,
            // and branch_flag records that same caller branch.
            t.sheet_no = _sheetNoSrv.GetSheetNo("AP", branchNo);
            t.branch_flag = branchNo;
            // A new sheet always starts unapproved with order status Not, and db_no and trans_no
            // are fixed values.
            t.approve_flag = ApproveFlag.NotApproved;
            t.order_status = OrderStatus.Not;           
            t.db_no = "-";//库存库
            t.trans_no = "AP";
            return t;
        }

        /// <summary>
        /// 用DTO主表数据实体对象创建修改master
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        /// <remarks>
        /// 说明：确保数据的逻辑性
        /// </remarks>
        protected override t_im_sheet_master CreateUpdateMaster(APMasterDTO dto, string operId, string branchNo)
        {
            // Only identifying and editable fields are filled; unlike CreateNewMaster, d_branch_no
            // is copied whole, and no sheet number, operator or date is generated, because
            // sheet_no comes from the DTO to identify the existing sheet.
            t_im_sheet_master t = new t_im_sheet_master();
            t.sheet_no = dto.sheet_no;
            t.branch_no = dto.branch_no;
            t.d_branch_no = dto.d_branch_no;
            t.memo = dto.memo;            
            t.supcust_no = dto.sup_no;
            t.order_man = dto.order_man;
            t.time_stamp = dto.time_stamp;
            t.approve_flag = ApproveFlag.NotApproved;
            return t;
        }


        /// <summary>
        /// 用DTO数据实体创建一个新的明细detail
        /// </summary>
        /// <param name="dto"></param>
        /// <remarks>
        /// 说明：确保数据的逻辑性
        /// </remarks>
        /// <returns></returns>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, APDetailDTO dto)
        {
            // The DTO's price becomes valid_price, which the Before*Save hooks multiply by
            // real_qty to replace the sub_amt copied here.
            t_im_sheet_detail t = new t_im_sheet_detail();
            t.flow_id = dto.flow_id;
            t.row_id = dto.row_id;
            t.item_no = dto.item_no;
            t.large_qty = dto.large_qty;
            t.memo = dto.memo;
            t.real_qty = dto.real_qty;
            t.sheet_no = sheetNo;
            t.sub_amt = dto.sub_amt;
            t.tax = dto.tax;
            t.valid_price = dto.price;
            return t;
        }

        #endregion

        #region 需要重写的表或明细更新的属性列表

        /// <summary>
        /// 需要进行更新的表头属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Each selector names one master column for the base class to write on update.
            var list = new List<Expression<Func<t_im_sheet_master, object>>>();            
            list.Add(e => e.branch_no);       //调入机构
            list.Add(e => e.memo);            //备注
            list.Add(e => e.order_man);       //订单联系人
            list.Add(e => e.sheet_amt);             //单据金额(总账单价总金额)
            list.Add(e => e.supcust_no);         //批发商客户编码
            list.Add(e => e.pay_date);              //付款日期（订单上使用）
            list.Add(e => e.work_date);              //交货日期（订单上使用）
            list.Add(e => e.sheet_amt);             //单据金额(总账单价总金额)
            list.Add(e => e.voucher_no);        //订单编码（pos上传订单号）
            list.Add(e => e.sale_way);      //销售类型（客户编码不按程序规则编号用）
            return list;
        }

        /// <summary>
        /// 需要进行更新的明细属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // sub_amt and valid_price are both listed, so the amount recomputed in
            // BeforeUpdateSave is the one written.
            var list = new List<Expression<Func<t_im_sheet_detail, object>>>();

            list.Add(e => e.item_no);               //商品编码
            list.Add(e => e.large_qty);             //大件号
            list.Add(e => e.memo);                  //行备注

            list.Add(e => e.order_qty);             //订单数量
            list.Add(e => e.orgi_price);            //最近进价
            list.Add(e => e.produce_date);          //生产日期
            list.Add(e => e.real_qty);              //实际数量
            list.Add(e => e.sale_price);        //零售单价

            list.Add(e => e.sheet_no);          //单号
            list.Add(e => e.sub_amt);               //折后金额
            list.Add(e => e.tax);                   //行税额
            list.Add(e => e.valid_price);      //成本单价
            return list;
        }
        #endregion

        #region 继续保存
        /// <summary>
        /// Steps run in a fixed order: bundle split, then optional auto-processing, then the base
        /// hook. A false result at any step returns false at once with err as that step left it, so
        /// later steps are skipped.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //捆绑拆分成组件
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            // The setting is read with default "0", and only the exact string "1" turns
            // auto-processing on.
            if(base.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0")=="1")
            { 
                //自动加工作业单
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }

            if (!base.AfterNewSave(master, details, operId, branchNo, ref err))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same chain as AfterNewSave. The split and auto-process steps work on the full
        /// details list, while the added, deleted and updated lists only reach the base hook.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            //捆绑拆分成组件
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            if (base.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            {
                //自动加工作业单
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }

            if (!base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region 捆绑商品拆分成组件

        /// <summary>
        /// 捆绑商品拆分成组件
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            // Duplicate item numbers do no harm because they are only used in a Contains test.
            var itemNos = details.Select(e => e.item_no).ToList();

            // Selects which of the sheet's items are flagged combine_sta "1" in t_bd_item_info.
            var queryItemNos= from i in Repository.t_bd_item_info
                     where i.combine_sta == "1" 
                     && itemNos.Contains(i.item_no)
                     select i.item_no;
            var lstCombineItemNos = queryItemNos.ToList();
            // The procedure runs only when at least one bundled item is found; otherwise msg is
            // left untouched.
            if(lstCombineItemNos !=null && lstCombineItemNos.Count > 0)
            {
                var itemNosStr = string.Join(",", lstCombineItemNos.ToArray());
                // Builds a notice listing the bundled items joined by commas, for example "A1,B2".
                // The method still returns true, so callers go on and msg carries the notice
                // rather than an error.
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", itemNosStr);

                // Both parameters are VarChar(20), matching the stored procedure call below.
                System.Data.SqlClient.SqlParameter[] parameters = {
						new System.Data.SqlClient.SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20),
                        new System.Data.SqlClient.SqlParameter("@tempsheet_no",System.Data.SqlDbType.VarChar,20)
            };

                // sheet_no must be non-null and is trimmed, and @tempsheet_no is passed as an
                // empty string.
                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                // Runs once for the whole sheet, not once per bundled item; the procedure receives
                // only the sheet number.
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parameters);
            }
            // Every path that reaches here returns true.
            return true;
        }

        #endregion
    }
}
