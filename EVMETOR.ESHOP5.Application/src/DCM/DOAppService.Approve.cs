/*
 * Approval hooks for a sheet-based service (a partial class). CreateApproveMaster builds the
 * master with the approval fields filled in, and GetMasterApproveProperties names the columns
 * handed on with it. BeforeApprove drops zero-quantity lines, re-saves the sheet, runs the base
 * and optional contrast checks, and may set order_status to "4". AfterApprove may run the quick DI
 * step and upload a work order, then returns the base result. The remaining private methods run
 * component-conversion stored procedures or build a DI sheet from an approved master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 捆绑商品转为成分商品销售处理（存储过程）
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            // Item numbers come from every detail line, duplicates included; Entity Framework
            // turns the Contains call below into a SQL IN list.
            var itemNos = details.Select(e => e.item_no).ToList();
            var itemTable = this.Repository.t_bd_item_info;
            // Only items whose combine_sta is "1" are treated as bundles here.
            var items = from i in itemTable
                         where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                        select i.item_no;
            var itemCodes = items.ToList();
            // With no bundle items, msg is left untouched and true is returned.
            if (itemCodes != null && itemCodes.Count > 0)
            {
                // For example, bundle items A1 and B2 produce "A1,B2" inside the message.
                string codes = string.Join(",", itemCodes.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", codes);
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                };
                // Trim requires a non-null sheet_no, otherwise a NullReferenceException is thrown
                // before the procedure runs.
                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                // The affected-row count is ignored, so true is returned either way; a SQL error
                // propagates as an exception.
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parameters);
                return true;
            }

            return true;
        }

        /// <summary>
        /// 自动加工商品转为成分商品销售处理（存储过程）
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            var itemTable = this.Repository.t_bd_item_info;
            // Same flow as CombineStaToComponent, but it selects items flagged "P" and calls a
            // different procedure.
            var items = from i in itemTable
                        where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                        select i.item_no;
            var itemCodes = items.ToList();
            if (itemCodes != null && itemCodes.Count > 0)
            {
                string codes = string.Join(",", itemCodes.ToArray());
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", codes);
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                };
                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", parameters);

                return true;
            }
            return true;
        }
        protected override t_im_sheet_master CreateApproveMaster(DOMasterDTO dto, string operId, string branchNo)
        {
            // A null dto yields a null master.
            if (dto == null)
                return null;

            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
         
            master.voucher_no = dto.voucher_no;
            master.sheet_amt = dto.sheet_amt;

            // Example: voucher "MD123" sets md_flag "1" and order_status OK; voucher "PO1" leaves
            // both unset, so order_status becomes "0" below.
            if (!string.IsNullOrEmpty(dto.voucher_no))
            {
                if (dto.voucher_no.StartsWith("MD"))
                {
                    master.md_flag = "1";
                    master.order_status = OrderStatus.OK;

                }
            }

            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.oper_date = DateTime.Now;
            // Keeps the OK status set for MD vouchers; every other master gets "0".
            master.order_status = master.order_status ?? "0";
            master.confirm_man = operId;

            master.work_date = System.DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        /// <summary>
        /// Lists the four master columns passed on for the approval update; order_status is among
        /// them, so the value chosen here or in BeforeApprove travels with the others.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> properties = new List<Expression<Func<t_im_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            properties.Add(e => e.order_status);                    
            return properties;
        }

        /// <summary>
        /// 审核处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Only lines whose real_qty is exactly 0 are removed; null quantities stay.
                // Example: lines with 5, 0 and null lose only the 0 line.
                var nullDet = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList<t_im_sheet_detail>();
                if (nullDet != null && nullDet.Count > 0)
                {
                    foreach (var nullqty in nullDet)
                        details.Remove(nullqty);
                    // If every line had zero quantity, approval stops with an error.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //数量明细重新计算出金额 由于控制了出库数量，导致直调出库单的金额和出库单据不匹配
                    if (!base.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, nullDet, ref err))//如果保存失败 ，则不继续做相关操作
                        return false;
                    //数量明细重新计算出金额 由于控制了出库数量，导致直调出库单的金额和出库单据不匹配
                    if (!this.SaveUpdate(master, details, null, nullDet, null, operId, branchNo, ref err))//如果保存失败 ，则不继续做相关操作
                    {
                        return false;
                    }
                }

                // Base checks run only after zero lines are gone and the sheet is re-saved.
                if (!base.BeforeApprove(master, details, operId, branchNo, ref err))
                    return false;

                // The contrast check runs only when the DO setting enables it.
                if (_doSetSrv.DoCheck())
                {
                    if (!ValidateContrast(master, details, ref err))
                        return false;
                }

                //检查是否可以关闭出库单
                //如果直调的复核单审核，将审核出库的复核的直调出库单，同时判断这些直调出库的数量是否可以关闭
                if (!string.IsNullOrEmpty(master.voucher_no) && master.voucher_no.Contains("MD"))
                {
                    // Loads the saved lines of the sheet named by voucher_no.
                    var details_qty = this.Repository.t_im_sheet_detail.Where(t => t.sheet_no == master.voucher_no).ToList();
                    // Closing is considered only when both sheets have the same line count.
                    if (details_qty.Count == details.Count)
                    {
                        //检查直调出库单明细的数量是否和直调复核单的相同
                        bool hadClose = true;
                        foreach (var det in details_qty)
                        {
                            // Each source line needs a current line with the same item_no whose
                            // wms_qty equals its qty. Example: source A=10, B=5 with current A=10,
                            // B=5 sets status "4"; current B=4 leaves it unchanged.
                            bool exist = details.Any(pg => pg.item_no == det.item_no
                                && pg.wms_qty == det.qty);
                            if (!exist)
                            {
                                hadClose = false;
                                break;
                            }
                        }
                        if (hadClose)
                        {
                            master.order_status = "4";
                        }
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception becomes the error message and fails approval.
                err = ex.Message;
                return false;
            }
        }

        public bool ValidateContrast(t_im_sheet_master master, IList<t_im_sheet_detail> details, ref string msg)
        {
            string sheetNo = string.Empty;
            sheetNo = master.sheet_no;
            // The check sheet is the first master whose voucher_no points at this sheet.
            var queryMaster = this.Repository.t_im_sheet_master.FirstOrDefault(t => t.voucher_no == sheetNo);
            if (queryMaster == null)
            {
                msg = "直调出库前必须复核，请先做复核单！";
                return false;
            }
            else
            {
                // On failure, the message ContrastSheet wrote is replaced by the one below.
                if (!_chAppSrv.ContrastSheet(queryMaster.sheet_no, ref msg))
                {
                    msg = string.Format("复核单{0}存在差异，请修改复核单或出库单！", queryMaster.sheet_no);
                    return false;
                }
                else
                {
                    // An existing check sheet must itself be approved ("1") before this sheet can
                    // pass.
                    if (queryMaster.approve_flag != "1")
                    {
                        msg = string.Format("直调出库单{0}已做复核单{1}，请先审核复核单！", sheetNo, queryMaster.sheet_no);
                        return false;
                    }
                }
            }
            return true;
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (DcmFastIn)
            {
                // A null branch_no throws here. The length test uses the trimmed value, while
                // Substring reads the raw value, so "0000A" qualifies.
                if (!string.IsNullOrEmpty(master.branch_no.Trim()) && master.branch_no.Trim().Length >= 4 && master.branch_no.Substring(0, 4) == "0000")
                {
                    // The return value is not checked; err may be filled while approval continues.
                    DealQuickDI(master, details, operId, branchNo, ref err);
                }
            }

            // Empty vouchers and those starting with DY, PI or MD skip the upload; its result is
            // likewise not checked.
            if (!string.IsNullOrEmpty(master.voucher_no) && !master.voucher_no.StartsWith("DY") && !master.voucher_no.StartsWith("PI") && !master.voucher_no.StartsWith("MD"))
            {
                UploadWOrder(master, operId, branchNo, ref err);
            }

            // The overall result comes from the base AfterApprove.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 创建快速调货单主表
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private t_im_sheet_master CreateQuickDIMaster(t_im_sheet_master master, string operId)
        {
            var q_master = new t_im_sheet_master();
            // The new DI sheet links back to the approved sheet through voucher_no.
            q_master.voucher_no = master.sheet_no;
            q_master.trans_no = "DI";
            q_master.db_no = "+";
            // The number comes from the DI sequence for the destination branch.
            q_master.sheet_no = _sheetNoSrv.GetSheetNo("DI", master.d_branch_no);
            q_master.approve_flag = ApproveFlag.NotApproved;
            q_master.oper_id = operId;
            q_master.oper_date = master.oper_date;
            q_master.order_man = operId;
            // Both Substring calls need branch numbers of at least four characters. Example:
            // d_branch_no "0102" gives branch_flag "0102" and d_branch_no "010201".
            q_master.branch_flag = master.d_branch_no.Substring(0, 4);
            q_master.sheet_amt = master.sheet_amt;
            q_master.branch_no = master.branch_no.Substring(0, 4);
            q_master.d_branch_no = master.d_branch_no + "01";
            q_master.memo = "总部快速调货";
            return q_master;
        }

        private List<t_im_sheet_detail> CreateQuickDIDetail(t_im_sheet_master master, List<t_im_sheet_detail> details)
        {
            List<t_im_sheet_detail> detailLst = new List<t_im_sheet_detail>();
            // Lines come from the database sheet named by master.voucher_no, not from the details
            // argument.
            var doDetails = this.Repository.t_im_sheet_detail.Where(p => p.sheet_no == master.voucher_no).ToList();
            doDetails.ForEach(p =>
            {
                var q_detail = new t_im_sheet_detail();
                q_detail.detail_id = 0;
                q_detail.sheet_no = master.sheet_no;
                q_detail.item_no = p.item_no;
                q_detail.colorsize_no = p.colorsize_no;
                q_detail.item_price = p.item_price;
                q_detail.amt = p.amt;
                q_detail.data_from = p.data_from;
                q_detail.hqr_qty = p.hqr_qty;
                q_detail.oper_date = master.oper_date;
                // Both qty and real_qty take the source line's wms_qty, so the transfer carries
                // the quantity actually handled.
                q_detail.qty = p.wms_qty;
                q_detail.real_qty = p.wms_qty;
                detailLst.Add(q_detail);
            });
            return detailLst;
        }
    }
}
