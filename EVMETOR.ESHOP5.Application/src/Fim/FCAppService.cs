/*
 * Runs the charge-sheet service on the t_fm_charge_master and t_fm_charge_detail tables by
 * overriding hooks of the generic sheet service. Before a new or updated sheet is saved, it lets
 * the base hook run and then sets the master's sheet_amt to the sum of the detail sub_amt values.
 * After save or approval, the Deal hooks copy selected master fields and the operator's id and
 * name into the DTO that is returned. For approval it names approve_flag, confirm_man and
 * work_date as the master properties.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class FCAppService : BaseSheetAppService<FCMasterDTO, FCDetailDTO, FCOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// The base service gets its own FCValidator, and each service instance creates its own
        /// SheetNoService.
        /// </summary>
        public FCAppService() : base(new FCValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Returns a blank DTO and ignores the master, so no master field is copied at this point.
        /// </summary>
        protected override FCMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new FCMasterDTO();
        }

        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            // Runs after the base hook so it totals the details as they stand then. A null sub_amt
            // counts as 0, so the total never becomes null: amounts 10, null and 5.5 give 15.5,
            // and an empty list gives 0.
            decimal? sheetAmt = 0;
            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.sub_amt ?? 0);
            }
            master.sheet_amt = sheetAmt;
        }

        protected override void DealNewReturnMasterDTO(FCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            // Only the new-save hook maps supcust_no to sup_no; the update hook leaves sup_no
            // untouched.
            mstDTO.sup_no = master.supcust_no;
        }

        protected override void DealUpdateReturnMasterDTO(FCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // Totals the full details list, not just the added or updated ones, so the master
            // stays equal to the sum of every line after an edit.
            decimal? sheetAmt = 0;
            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.sub_amt ?? 0);
            }
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// Lambdas naming the three master columns handed to the base approval step.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>()
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        protected override void DealApproveReturnMasterDTO(FCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            // confirm_man takes the approving operator's id rather than a value read from the
            // master, and isApproved is set to true with no check.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
