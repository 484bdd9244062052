/*
 * Builds the JO sheet's save and approval behaviour on top of the shared business app service,
 * mapping JO detail DTOs to t_im_sheet_detail rows and naming the master and detail columns
 * written on update and approval. Before approval, detail rows with a real quantity of zero are
 * removed from the sheet, the shortened sheet is validated and saved as an update, and only then
 * does the base approval run. The new-save, update-save and after-approve hooks pass straight
 * through to the base class.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    using EVMETOR.ESHOP5.Domain.Stm.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Implement;

    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        protected virtual IJOValidator Validator
        {
            get
            {
                // The cast throws InvalidCastException if SheetValidator is not an IJOValidator.
                return (IJOValidator)SheetValidator;
            }
        }


        protected override void DealUpdateReturnMasterDTO(JOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            // Copies the persisted time_stamp back so the DTO returned to the caller carries the
            // master's current stamp rather than the one it sent.
            mstDTO.time_stamp = master.time_stamp;

        }

        /// <summary>
        /// The DTO's price is stored in valid_price; fields not assigned here stay at their
        /// defaults on the new row.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, JODetailDTO dto)
        {
            var d = new t_im_sheet_detail();
            d.flow_id = dto.flow_id;
            d.row_id = dto.row_id;
            d.item_no = dto.item_no;
            d.large_qty = dto.large_qty;
            d.sale_price = dto.sale_price;
            d.memo = dto.memo;
            d.real_qty = dto.real_qty;
            d.sheet_no = sheetNo;
            d.produce_date = dto.produce_date;
            d.sub_amt = dto.sub_amt;
            d.tax = dto.tax;
            d.valid_date = dto.valid_date;
            d.valid_price = dto.price;
            return d;
        }


        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Lists the master columns handed to the base class for an update save.
            var ps = new List<Expression<Func<t_im_sheet_master, object>>>();

            ps.Add(e => e.branch_no);
            ps.Add(e => e.memo);
            ps.Add(e => e.db_no);
            ps.Add(e => e.order_man);
            ps.Add(e => e.sheet_amt);
            ps.Add(e => e.supcust_no);
            ps.Add(e => e.pay_date);
            ps.Add(e => e.work_date);
            ps.Add(e => e.sheet_amt);
            ps.Add(e => e.reason_no);
            ps.Add(e => e.sale_way);

            return ps;
        }

        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Lists the detail columns handed to the base class for an update save.
            var ps = new List<Expression<Func<t_im_sheet_detail, object>>>();

            ps.Add(e => e.item_no);
            ps.Add(e => e.large_qty);
            ps.Add(e => e.memo);
            ps.Add(e => e.order_qty);
            ps.Add(e => e.orgi_price);
            ps.Add(e => e.produce_date);
            ps.Add(e => e.real_qty);
            ps.Add(e => e.sale_price);
            ps.Add(e => e.sheet_no);
            ps.Add(e => e.sub_amt);
            ps.Add(e => e.valid_date);
            ps.Add(e => e.tax);
            ps.Add(e => e.item_barcode);
            ps.Add(e => e.valid_price);

            return ps;
        }


        /// <summary>
        /// 新单保存后处理
        /// </summary>
        /// <returns></returns>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Delegates unchanged, so the result and any err come from the base implementation.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 修改保存后处理
        /// </summary>
        /// <returns></returns>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #region 审核

        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Approval writes only the flag, the confirming operator and the work date on the
            // master.
            var ps = new List<Expression<Func<t_im_sheet_master, object>>>();

            ps.Add(e => e.approve_flag);
            ps.Add(e => e.confirm_man);
            ps.Add(e => e.work_date);

            return ps;
        }

        /// <summary>
        /// 审核前处理,把数量为0的商品先删除
        /// </summary>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Only rows whose real_qty is exactly zero are dropped; negative quantities are
                // kept.
                var zeroQtyDetails = details.Where(x => x.real_qty == 0m).ToList();
                if (zeroQtyDetails != null && zeroQtyDetails.Count > 0)
                {
                    foreach (var d in zeroQtyDetails)
                    {
                        // Mutates the caller's list, so the later base approval sees only the
                        // remaining rows.
                        details.Remove(d);
                    }

                    // Example: quantities 5, 0 and 3 leave two rows and continue; a sheet with
                    // every row at zero ends here with an error.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The removed rows are passed to the validator and then to SaveUpdate, so the
                    // deletion is checked and persisted before approval proceeds.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroQtyDetails, ref err, null))
                    {
                        return false;
                    }

                    if (!SaveUpdate(master, details, null, zeroQtyDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // Runs when there are no zero rows, or after the zero rows have been saved away.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes err's message and a false result, so it is not rethrown to
                // the caller.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核后处理
        /// </summary>
        /// <returns></returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion
    }
}
