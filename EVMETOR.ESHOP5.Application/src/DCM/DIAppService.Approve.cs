/*
 * Handles save and approval hooks for a sheet made of a t_im_sheet_master header and
 * t_im_sheet_detail lines. After a new or updated sheet is saved, lines whose items are flagged as
 * bundles are passed to a stored procedure for conversion into component items. When the
 * Open_Auto_Process setting is on, lines flagged as processed items go through a second procedure.
 * Before approval, lines with a zero quantity are dropped and the sheet is validated and saved
 * again. The approval step writes only a small set of header columns and sends them back in the
 * DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Lists the detail columns written when an existing sheet is saved again; a column left
        /// out here keeps its stored value on update.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var props = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>>>
            {
                e => e.item_no,
                e => e.large_qty,//箱数量
                e => e.memo,
                e => e.order_qty,//采购数量
                e => e.orgi_price,//采购价
                e => e.produce_date,//生产日期
                e => e.valid_date,//有效期
                e => (decimal?)e.real_qty,//进货件数
                e => e.sale_price,
                e => e.sheet_no,
                e => (decimal?)e.sub_amt,
                e => e.tax,//税金额
                e =>e.item_barcode,//商品条码
                e=>e.valid_price 
            };

            return props;
        }

        /// <summary>
        /// The bundle conversion always runs first. The processed-item conversion runs only if the
        /// Open_Auto_Process setting reads "1", and the setting defaults to "0" when absent. The
        /// base save hook runs last.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details,
            string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details,ref err))
                return false;
            if(sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0")=="1")
            if (!AutoProcessToComponent(master, details, ref err))
                return false;
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Same sequence as AfterNewSave, run on the full detail list rather than only the added,
        /// deleted or updated lines.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Matches detail item numbers against items whose combine_sta is "1". If items A and B
        /// match, msg becomes the notice naming "A,B", and pr_dm_combitem runs once for the whole
        /// sheet. It returns true whether or not anything matched, so msg serves only as a notice.
        /// </summary>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            /*判断商单中是否存在捆绑商品，存在货当做成分商品处理*/
            var itemNos = details.Select(e => e.item_no).ToList();
            var query = Repository.t_bd_item_info
                .Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no))
                .Select(i => i.item_no);
            var list = query.ToList();
            if (list != null && list.Count > 0)
            {
                var itnos = string.Join(",", list.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品入库!", itnos);

                SqlParameter[] paramArray ={
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
					new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
				};
                // The sheet number is trimmed to fit the 20-character VarChar parameter. The temp
                // sheet number is sent empty.
                paramArray[0].Value = master.sheet_no.Trim();
                paramArray[1].Value = string.Empty;
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", paramArray);
            }
            return true;
        }


        /// <summary>
        /// Same pattern as CombineStaToComponent, but it matches combine_sta "P" and calls
        /// pr_dm_autoprocess_combitem. When both steps find items, this message overwrites the
        /// bundle message.
        /// </summary>
        private bool AutoProcessToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            /*判断商单中是否存在加工商品，存在货当做成分商品处理*/
            var itemNos = details.Select(e => e.item_no).ToList();
            var query = Repository.t_bd_item_info
                .Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no))
                .Select(i => i.item_no);
            var list = query.ToList();
            if (list != null && list.Count > 0)
            {
                var itnos = string.Join(",", list.ToArray());
                msg = string.Format("商品【{0}】是加工商品，将被转换成成分商品入库!", itnos);

                SqlParameter[] paramArray ={
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
					new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
				};
                paramArray[0].Value = master.sheet_no.Trim();
                paramArray[1].Value = string.Empty;
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", paramArray);
            }
            return true;
        }

        /// <summary>
        /// The work date and time stamp come from the saved master entity. The confirmer is the
        /// approving operator, not a value stored earlier on the sheet.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(DIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            
        }

        /// <summary>
        /// Approval updates only these three header columns. Other header fields are left as
        /// stored.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        /// <summary>
        /// Lines whose real_qty equals zero are removed from the caller's details list in place;
        /// null quantities are kept. If every line is removed, approval stops with an error.
        /// Otherwise the trimmed sheet is validated and saved through SaveUpdate, with the removed
        /// lines passed along, before the base approval check runs.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                var nullQtyList = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                if (nullQtyList != null && nullQtyList.Count > 0)
                {
                    foreach (var item in nullQtyList)
                    {
                        details.Remove(item);
                    }
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    else
                    {
                        if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, nullQtyList, ref err))
                        {
                            return false;
                        }
                        else
                        {
                            if (!SaveUpdate(master, details, null, nullQtyList, null, operId, branchNo, ref err))
                            {
                                return false;
                            }
                        }
                    }
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);

            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Adds nothing beyond the base approval hook.
        /// </summary>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
    }
}
