/*
 * Save hooks for the price-adjustment sheet service, run around the base class's new and update
 * saves of a sheet master and its detail rows. Before either save, each detail row's sub_amt is
 * recomputed from valid_price and real_qty, so stored line amounts follow the price and quantity
 * sent. After saving, CombineStaToComponent runs, then AutoProcessToComponent only when the system
 * setting Open_Auto_Process is "1"; the first failure returns false with err set. The two
 * property-list methods name the master and detail columns for update saves, and the Deal methods
 * copy saved values back into the master DTO returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 电子调价单
    /// </summary>
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO,t_pm_sheet_master, t_pm_sheet_detail>
    {

        /// <summary>
        /// A DYValidator goes to the base class, and each instance builds its own setting, sheet
        /// number, grant and cache objects.
        /// </summary>
        public DYAppService()
            : base(new DYValidator())
        {
            this._dySetSrv = new DYSetting();
            this._sheetNoSrv = new SheetNoService();
            this._grantSrv = new OperGrantService();
            this._cache = new Cache();
        }



        protected override void BeforeNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var item in details)
            {
                // For example, valid_price 2.5 and real_qty 4 give sub_amt 10; this runs before
                // base.BeforeNewSave, so the base sees the computed amounts.
                item.sub_amt = item.valid_price * item.real_qty;
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null lists are swapped for empty ones so the loops below cannot throw, and the base
            // then receives empty lists instead of null; deletedDetails is passed on unchanged and
            // may still be null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }
            // All three lists are recomputed; a row found in more than one list just gets the same
            // product again.
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price * item.real_qty;
            }
            foreach (var item in addedDetails)
            {
                item.sub_amt = item.valid_price * item.real_qty;
            }
            foreach (var item in updatedDetails)
            {
                item.sub_amt = item.valid_price * item.real_qty;
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override void DealNewReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies values produced by the save, such as the sheet number, time_stamp and
            // sheet_amt, so the caller holds what was stored.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override void DealUpdateReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The modifier id and date come from the saved master, but the name comes from the
            // operName argument.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Master columns taken when an existing sheet is updated; sheet_amt is listed twice.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var list = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>
            {
                e=>e.branch_no,
                e=>e.memo,
                e=>e.modified_date,
                e=>e.modified_id,
                e=>e.order_man,
                e=>e.sheet_amt,
                e=>e.supcust_no,
                e=>e.pay_date,
                e=>e.work_date,
                e=>e.sheet_amt,
                e=>e.voucher_no,
                e=>e.sale_way,
                e=>e.d_branch_no,
                e=>e.valid_date
            };
            return list;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Detail columns taken on update; sub_amt is included so the amount from
            // BeforeUpdateSave is carried along.
            var list = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>>
            {
                e=>e.item_no,
                e=>e.large_qty,

                e=>e.memo,
                e=>e.order_qty,
                e=>e.orgi_price,

                e=>e.produce_date,
                e=>e.real_qty,
                e=>e.row_id,

                e=>e.sale_price,
                e=>e.send_qty,
                e=>e.sheet_no,

                e=>e.sub_amt,
                e=>e.tax,

                e=>e.valid_price,
            };
            return list;
        }

        /// <summary>
        /// 保存后固化
        /// </summary>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo,ref string err)
        {
            // CombineStaToComponent runs first; if it fails, neither the auto process nor the base
            // AfterNewSave runs.
            if (!this.CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            // The setting defaults to "0" when missing, so the auto process stays off unless it is
            // set to exactly "1".
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process","0")=="1")
            {
                if (!this.AutoProcessToComponent(master, details, ref err))
                {
                    return false;
                }
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Same chain as after a new save; only the full details list goes to both steps, not
            // the added, deleted or updated lists.
            if (!this.CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process","0")=="1")
            {
                if (!this.AutoProcessToComponent(master, details, ref err))
                {
                    return false;
                }
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
    }

}
