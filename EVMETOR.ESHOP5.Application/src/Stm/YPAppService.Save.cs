/*
 * Adds the save-side behaviour of the 医配 check-record sheet service on top of the generic
 * master/detail sheet base: the columns an update may write, the values copied back into the
 * returned DTO, and extra steps after a new or updated sheet is saved. Both post-save hooks run
 * the same sequence: expand bundled items through one stored procedure, then, only when the
 * Open_Auto_Process setting is "1", expand auto-process items through another, and only then hand
 * over to the base hook. Both expansion helpers look up the saved detail items in t_bd_item_info
 * by their combine_sta flag and pass the sheet number with transaction code "YP" to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using BLL = EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 医配业务接口实现
    /// </summary>
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        private IYPSetting _ypSetSrv; //医配参数接口
        private ISheetNoService _sheetNoSrv; //单据号接口
        private IOperGrantService _grantSrv; //授权接口
        private ISysSettingService _sysSetSrv; //参数设置接口
        private ISupplyService _supSrv; //供应商接口
        private IBranchService _branchSrv; //机构接口
        private IPriceService _priceSrv;  //定价接口

        /// <summary>
        ///  构造
        /// </summary>
        public YPAppService()
            : base(new YPValidator())
        {
            // Every collaborator is built directly here, so each service instance owns its own
            // repository and service objects; the base class gets a YPValidator for checking
            // sheets.
            _rep = new EvmetorRepository();
            _ypSetSrv = new YPSetting(); //医配参数接口
            _sheetNoSrv = new SheetNoService(); //单据号接口
            _grantSrv = new OperGrantService(); //授权接口
            _sysSetSrv = new SysSettingService(); //参数设置接口
            _supSrv = new SupplyService(); //供应商接口
            _branchSrv = new BranchService(); //机构接口
            _priceSrv = new PriceService(); //定价接口
        }

        /// <summary>
        /// 新建后处理DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(YPMasterDTO mstDTO, t_im_checkrecord_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the values fixed during the insert (sheet number, time stamp, print count)
            // back onto the DTO, so the caller holds the saved sheet's identity.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 更新后处理DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(YPMasterDTO mstDTO, t_im_checkrecord_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only the modifier name and the new time stamp are refreshed after an update; other
            // DTO fields stay as the caller sent them.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 获取更新主表时需要更新的属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_checkrecord_master, object>>> GetMasterUpdateProperties()
        {
            // Only these master columns are written when an existing sheet is updated; any column
            // left out keeps its stored value, so a newly editable field must be added here.
            return new List<Expression<Func<t_im_checkrecord_master, object>>>()
            {
                e=>e.branch_no,        
                e=>e.memo,
                e=>e.check_id,
                e=>e.sheet_no,
            };
        }

        /// <summary>
        /// 获取更新子表时需要更新的属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_checkrecord_detail, object>>> GetDetailUpdateProperties()
        {
            // Same rule for detail rows: only the item number, the three quantity columns and
            // sheet_no are written on update.
            return new List<Expression<Func<t_im_checkrecord_detail, object>>>()
            {
                e=>e.item_no,
                e=>e.c_qty,
                e=>e.f_qty,
                e=>e.m_qty,
                e=>e.sheet_no
            };
        }

        /// <summary>
        /// 保存后处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterNewSave(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, string operId, string branchNo, ref string err)
        {
            // Bundle expansion runs before auto-process expansion and before the base hook, so the
            // base step comes last.
            if (!CombineStaToComponent(master, details, ref err)) //检查下面的明细商品是否有捆绑商品,如果有,要拆分成成份商品
            {
                return false;
            }

            // Any setting value other than "1" skips auto-process expansion entirely.
            if (_sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err)) //检查下面的明细商品是否有自动加工商品,如果有,要拆分成成份商品
                {
                    return false;
                }
            }

            // The base hook is reached only after the expansion steps return true.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 更新后处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterUpdateSave(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, List<t_im_checkrecord_detail> addedDetails,
            List<t_im_checkrecord_detail> deletedDetails, List<t_im_checkrecord_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Same order as after a new save; the full detail list is checked, not just added or
            // updated rows, so existing bundled lines are sent again.
            if (!CombineStaToComponent(master, details, ref err)) //检查下面的明细商品是否有捆绑商品,如果有,要拆分成成份商品
            {
                return false;
            }

            if (_sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err)) //检查下面的明细商品是否有自动加工商品,如果有,要拆分成成份商品
                {
                    return false;
                }
            }

            // Added, deleted and updated lists are passed unchanged to the base hook; the
            // expansion steps do not use them.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }


        /// <summary>
        /// 保存后检验捆绑商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, ref string err)
        {
            // Item numbers come from the in-memory detail list; duplicates are harmless because
            // they only feed a Contains filter.
            var itemNos = details.Select(e => e.item_no).ToList();
            // combine_sta "1" marks a bundled item; the query runs when ToList is called on the
            // next line.
            var items = this.Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var parentItemNos = items.ToList();
            // With no bundled items the method returns true without touching the database.
            if (parentItemNos != null && parentItemNos.Count > 0)
            {
                // Builds a comma list, e.g. items A and C give "A,C," and Trim(',') below turns it
                // into "A,C".
                string sParentItemNo = "";
                foreach (string str in parentItemNos)
                {
                    sParentItemNo += str + ",";
                }

                if (!string.IsNullOrEmpty(sParentItemNo))
                {
                    // err carries a notice for the caller while the method still returns true, so
                    // this text is not a save failure.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", sParentItemNo.Trim(','));
                }

                // Parameter order matches the positional placeholders in the exec string below.
                SqlParameter[] parameters = new SqlParameter[] 
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@trans_no", SqlDbType.VarChar, 2),
                    new SqlParameter("@addsql", SqlDbType.VarChar),
                };

                // Trim assumes sheet_no is already set on the saved master; a null value would
                // throw here.
                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                // "YP" tells the procedure which sheet type the sheet number belongs to.
                parameters[2].Value = "YP";
                parameters[3].Value = "";
                // The procedure works on rows stored under this sheet number, so it must run after
                // the details are saved.
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parameters);
                // The procedure call returns no status here, so this path reports success.
                return true;
            }

            return true;
        }

        /// <summary>
        /// 保存后检验自动加工商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, ref string err)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // combine_sta "P" marks an auto-process item; the detail list used is the same
            // in-memory one passed in, not reread after bundle expansion.
            var items = this.Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var parentItemNos = items.ToList();
            if (parentItemNos != null && parentItemNos.Count > 0)
            {
                string sParentItemNo = "";
                foreach (string str in parentItemNos)
                {
                    sParentItemNo += str + ",";
                }

                if (!string.IsNullOrEmpty(sParentItemNo))
                {
                    // If both helpers find items, this message overwrites the bundle notice set
                    // earlier in the same save.
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品!", sParentItemNo.Trim(','));
                }

                SqlParameter[] parameters = new SqlParameter[] 
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@trans_no", SqlDbType.VarChar, 2),
                    new SqlParameter("@addsql", SqlDbType.VarChar),
                };

                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                parameters[2].Value = "YP";
                parameters[3].Value = "";
                // Same parameters as the bundle step, but a different procedure handles the
                // auto-process items.
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_autoprocess_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parameters);
                return true;
            }

            // Reached when no auto-process items are found.
            return true;
        }
    }
}
