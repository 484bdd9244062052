/*
 * Supplies the stock-sheet service's hooks around save and approval: it copies saved master values
 * back into the returned DTO after a new save, an update or an approval. It also lists the master
 * and detail columns written on update and approval. Before approval it drops detail lines whose
 * real quantity is zero, then validates and saves that change before handing over to the base
 * approval check. The after-save and after-approve hooks pass straight through to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class DCAppService : BaseBusinessAppService<DCMasterDTO, DCDetailDTO,
       DCOrderDTO, DCItemDTO, BaseBarcodeQtyDTO,
       t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// Casts the shared SheetValidator, so an instance whose validator does not implement
        /// IDCValidator throws InvalidCastException on access.
        /// </summary>
        protected virtual IDCValidator Validator
        {
            get { return (IDCValidator)this.SheetValidator; }
        }

        /// <summary>
        /// Each service instance creates its own setting and sheet-number service objects when it
        /// is constructed.
        /// </summary>
        private IDCSetting _dcSetSrv = new DCSetting();
        private ISheetNoService _sheetNoSrv = new SheetNoService();



        /// <summary>
        /// 新建后返回masterDTO,用于返回单号
        /// </summary>
        protected override void DealNewReturnMasterDTO(DCMasterDTO mstDTO,
            t_im_sheet_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            // The sheet number is only known after the save, so it is copied back for the caller
            // along with the stored amount, print count and time stamp.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 修改后返回masterDTO,用于返回修改人名称,当前最新时间戳
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DCMasterDTO mstDTO,
           t_im_sheet_master master, string operId, string operName,
           string branchNo, string branchName)
        {
            // Only the modifier name and fresh time stamp change on update, so only these are
            // refreshed in the returned DTO.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Master columns listed for writing when an existing sheet is updated.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var includeProperties = new List<Expression<Func<t_im_sheet_master, object>>>()
            {
                e=>e.branch_no,
                e=>e.memo,
                e=>e.db_no,
                e=>e.order_man,
                e=>e.sheet_amt,
                e=>e.supcust_no,
                e=>e.pay_date,
                e=>e.work_date,
                e=>e.sheet_amt,
                e=>e.reason_no,
                e=>e.sale_way
            };
            return includeProperties;
        }

        /// <summary>
        /// Detail columns listed for writing when detail lines are updated.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>>
            GetDetailUpdateProperties()
        {
            var includeProperties = new List<Expression<Func<t_im_sheet_detail, object>>>()
            {
                e=>e.item_no,
                e=>e.large_qty,
                e=>e.memo,
                e=>e.order_qty,
                e=>e.orgi_price,
                e=>e.produce_date,
                e=>e.real_qty,
                e=>e.sale_price,
                e=>e.sheet_no,
                e=>e.sub_amt,
                e=>e.valid_date,
                e=>e.tax,
                e=>e.item_barcode,
                e=>e.valid_price
            };
            return includeProperties;
        }

        /// <summary>
        /// Adds nothing after a new save and returns the base result unchanged.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master,
          List<t_im_sheet_detail> details, string operId, string branchNo,
          ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Adds nothing after an update save and returns the base result unchanged.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master,
            List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails,
            List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails,
                updatedDetails, operId, branchNo, ref err);
        }


        /// <summary>
        /// Marks the returned DTO approved and records the approver id, name, work date and new
        /// time stamp.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(DCMasterDTO mstDTO,
            t_im_sheet_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Approval writes only the approval flag, approver and work date on the master.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_im_sheet_master, object>>>()
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        protected override bool BeforeApprove(t_im_sheet_master master,
            List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // For example, lines with real_qty 5, 0 and 3 give a removeList of one line and
                // leave two in details; this changes the caller's list in place.
                List<t_im_sheet_detail> removeList = details.Where(x => x.real_qty == 0).ToList();
                // ToList never returns null, so this branch runs only when some line has zero
                // quantity; otherwise approval goes straight to the base check.
                if (removeList != null && removeList.Count > 0)
                {
                    foreach (t_im_sheet_detail detail in removeList)
                    {
                        details.Remove(detail);

                    }
                    // If every line had zero quantity, approval is refused rather than approving
                    // an empty sheet.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, removeList, ref err))
                    {
                        return false;

                    }
                    // The zero lines are passed to SaveUpdate as the deleted set, so the stored
                    // sheet matches the trimmed list before approval continues.
                    if (!SaveUpdate(master, details, null, removeList, null,
                        operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // The base approval check runs only after any trimming has been validated and
                // saved.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception is turned into the error message and a false result instead of
                // propagating.
                err = ex.Message;
                return false;

            }
        }

        protected override bool AfterApprove(t_im_sheet_master master,
          List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing after approval and returns the base result unchanged.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

    }
}
