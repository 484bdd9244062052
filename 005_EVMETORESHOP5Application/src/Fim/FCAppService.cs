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
    /// <summary>
    /// Application service for sheets with the "FC" prefix. Masters and details are stored in
    /// t_fm_charge_master and t_fm_charge_detail, the same tables PBAppService uses; trans_no tells
    /// the two kinds apart.
    /// </summary>
    public class FCAppService : BaseSheetAppService<FCMasterDTO, FCDetailDTO, FCOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        private ISheetNoService _sheetNoSrv;

        public FCAppService() : base(new FCValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        protected override FCMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new FCMasterDTO();
        }

        /// <summary>
        /// Builds the grid's totals row, always exactly one row, labelled "合计" in the charge_no
        /// column so it lines up under the charge codes.
        /// </summary>
        public override List<FCDetailDTO> GetFooterDTO(List<FCDetailDTO> details)
        {
            var footerDTOs = new List<FCDetailDTO>();
            // A null or empty list yields a label-only row with sub_amt left null, so the grid
            // shows a blank total instead of zero.
            if (details != null && details.Count > 0)
            {
                decimal total = 0;
                foreach (var detail in details)
                {
                    // A line with no amount counts as zero. For example, 12.50, null and 7.50
                    // total 20.00.
                    total += (detail.sub_amt ?? 0);
                }
                footerDTOs.Add(new FCDetailDTO()
                {
                    charge_no = "合计",
                    sub_amt = total
                });
            }

            if (footerDTOs.Count == 0)
            {
                footerDTOs.Add(new FCDetailDTO()
                {
                    charge_no = "合计"
                });
            }

            return footerDTOs;
        }

        /// <summary>
        /// The base step runs first, then sheet_amt is recomputed from the lines being saved, so
        /// any client-sent total is overwritten.
        /// </summary>
        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            // Starts at zero rather than null. Because every term is coalesced, the sum never
            // becomes null, and an empty detail list gives 0.
            decimal? sheetAmt = 0;
            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.sub_amt ?? 0);
            }
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it builds a new unapproved master stamped with
        /// the current time.
        /// </summary>
        protected override t_fm_charge_master CreateNewMaster(FCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }

            return new t_fm_charge_master()
            {
                branch_no = dto.branch_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                inout_flag = dto.inout_flag,
                is_internal = "0",
                approve_flag = ApproveFlag.NotApproved,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                pay_date = dto.pay_date,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("FC", branchNo),
                trans_no = "FC",
                branch_flag = branchNo,
                create_date = DateTime.Now,
                create_branch = branchNo,
                create_operid = dto.oper_id
            };
        }

        /// <summary>
        /// Copies server-assigned values (number, stamp, total, print count) back so the client
        /// sees what was actually stored.
        /// </summary>
        protected override void DealNewReturnMasterDTO(FCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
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

        /// <summary>
        /// Editing always resets approve_flag to not approved. The time_stamp from the DTO is
        /// carried over unchanged.
        /// </summary>
        protected override t_fm_charge_master CreateUpdateMaster(FCMasterDTO dto, string operId, string branchNo)
        {
            return new t_fm_charge_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                pay_date = dto.pay_date,
                inout_flag = dto.inout_flag,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved
            };
        }

        protected override t_fm_charge_detail CreateDetail(string sheetNo, FCDetailDTO dto)
        {
            return new t_fm_charge_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                charge_no = dto.charge_no,
                remark = dto.remark
            };
        }

        /// <summary>
        /// Only the amount and remark of existing lines are written on update. A change to
        /// charge_no on an existing line is not persisted.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>>()
            {
                e => e.sub_amt,
                e => e.remark
            };
        }

        /// <summary>
        /// The total is recomputed from the full current detail list, not from the added, deleted
        /// or updated subsets.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? sheetAmt = 0;
            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.sub_amt ?? 0);
            }
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it builds the approval record, with the calling
        /// operator as confirm_man and the current time as work_date.
        /// </summary>
        protected override t_fm_charge_master CreateApproveMaster(FCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }

            return new t_fm_charge_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
        }

        /// <summary>
        /// Approval writes only these three columns. All other master fields stay as stored.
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

        /// <summary>
        /// Marks the returned DTO approved and reports the approver by the caller's id and name.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(FCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
