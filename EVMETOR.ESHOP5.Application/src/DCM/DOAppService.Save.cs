/*
 * Turns sheet DTOs into t_im_sheet_master and t_im_sheet_detail entities for sheets numbered with
 * the "DO" prefix, and hooks into the base class save pipeline. Before each save, every detail's
 * sub_amt is recomputed as valid_price times real_qty. After each save, CombineStaToComponent runs
 * first and AutoProcessToComponent runs only when the system setting allows it, and the base hook
 * is reached only if both succeed. The update and stop property lists tell the base class which
 * columns these operations touch. The code relies on services shared with the rest of the partial
 * class: _sheetNoSrv, _doSetSrv, sysSetSrv and Repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO,
        t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Hands the base class order_status and memo as the master columns for its stop handling;
        /// how they are written is up to the base.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterStopProperties()
        {
            var properties = new List<Expression<Func<t_im_sheet_master, object>>>();
            properties.Add(e => e.order_status);
            properties.Add(e => e.memo);
            return properties;
        }

        /// <summary>
        /// Recomputes sub_amt on every detail before the base new-save runs, with null counted as
        /// zero; for example, price 2.5 and quantity 4 give 10, and price 2.5 with a null quantity
        /// gives 0.
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty ones, so the loops below and the base call
            // always receive lists; deletedDetails is passed on unchanged.
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }
            //计算sub_amt字段
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            // An item that appears in more than one list is recomputed each time, but it gets the
            // same value every time.
            foreach (var item in addedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in updatedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// A null DTO yields a null master; the DTO's sup_no goes into supcust_no, and oper_date
        /// takes the local clock.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(DOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master mst = new t_im_sheet_master();
            mst.branch_no = dto.branch_no;
            mst.order_man = dto.order_man;
            mst.memo = dto.memo;
            mst.supcust_no = dto.sup_no;
            mst.d_branch_no = dto.d_branch_no;
            mst.oper_date = DateTime.Now;
            mst.oper_id = operId;
            mst.time_stamp = dto.time_stamp;
            mst.voucher_no = dto.voucher_no;
            // Only voucher numbers that begin with "MD" set md_flag to "1"; any other voucher
            // number leaves md_flag unassigned.
            if (!string.IsNullOrEmpty(dto.voucher_no) && dto.voucher_no.StartsWith("MD"))
            {
                mst.md_flag = "1";
            }
            // The sheet number and branch_flag come from the caller's branchNo, not from
            // dto.branch_no, so the two branches can differ.
            mst.sheet_no = _sheetNoSrv.GetSheetNo("DO", branchNo);
            mst.branch_flag = branchNo;
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.order_status = OrderStatus.Not;
            mst.db_no = "-";
            mst.trans_no = "DO";
            // check_flag is set to "0" only when DoCheck returns true; otherwise it stays
            // unassigned.
            if (_doSetSrv.DoCheck())
            {
                //设置单据状态为新建
                mst.check_flag = "0";
            }
            return mst;
        }

        /// <summary>
        /// The DTO's sheet_no identifies the existing sheet. Unlike CreateNewMaster, this method
        /// has no null check on the DTO and does not set oper_id, oper_date or the sheet-number
        /// fields.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(DOMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master mst = new t_im_sheet_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no;
            mst.d_branch_no = dto.d_branch_no;
            mst.voucher_no = dto.voucher_no;
            mst.memo = dto.memo;
            mst.supcust_no = dto.sup_no;
            mst.order_man = dto.order_man;
            mst.time_stamp = dto.time_stamp;
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.order_status = OrderStatus.Not;
            return mst;
        }

        protected override t_im_sheet_detail CreateDetail(string sheetNo, DODetailDTO dto)
        {
            // A null dto.price becomes 0 in valid_price, while real_qty may stay null.
            t_im_sheet_detail d = new t_im_sheet_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sheet_no = sheetNo,
                produce_date = dto.produce_date,
                tax = dto.tax,
                valid_date = dto.valid_date,
                valid_price = dto.price.GetValueOrDefault(),
            };
            d.row_id = dto.row_id;
            // Nullable multiplication gives a null sub_amt whenever real_qty or valid_price is
            // null; the before-save hooks then overwrite it, treating the nulls as zero.
            d.sub_amt = d.real_qty * d.valid_price;
            return d;
        }

        #region 基类需要重写的方法
        /// <summary>
        /// These are the master columns passed to the base class for updates; approve_flag and
        /// order_status, which CreateUpdateMaster resets, are not among them.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var properties = new List<Expression<Func<t_im_sheet_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_man);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date);
            properties.Add(e => e.work_date);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.voucher_no);
            properties.Add(e => e.sale_way);
            properties.Add(e => e.d_branch_no);
            return properties;
        }

        /// <summary>
        /// sub_amt is listed here, so the value recomputed in BeforeUpdateSave is among the detail
        /// columns passed to the base class.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var properties = new List<Expression<Func<t_im_sheet_detail, object>>>();
            properties.Add(e => e.item_no);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_qty);
            properties.Add(e => e.orgi_price);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.sub_amt);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.tax);
            properties.Add(e => e.valid_price);
            properties.Add(e => e.item_barcode);
            return properties;
        }
        #endregion

        #region 基类扩展方法
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // On failure, err is filled in by the helper and the save reports false without
            // reaching the base hook.
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            // Auto-processing runs only when Open_Auto_Process reads "1"; when the setting is
            // missing, the supplied default "0" skips it.
            if (base.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                {
                    return false;
                }
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Re-reads the stored master by sheet number; if its check_flag is "1", the update is
            // rejected with a message saying the sheet already has a recheck sheet and can no
            // longer be modified.
            var checkSheet = base.Repository.t_im_sheet_master.FirstOrDefault(t => t.sheet_no == master.sheet_no);
            if (checkSheet.check_flag == "1")
            {
                err = "单据已做复核单，不能再进行修改!";
                return false;
            }
            // After the check passes, the same combine and auto-process sequence as AfterNewSave
            // runs before the base update hook.
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            if (base.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                {
                    return false;
                }
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        #endregion
    }
}
