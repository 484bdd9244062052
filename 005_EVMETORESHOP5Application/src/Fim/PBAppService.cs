using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Application service for sheets with the "PB" prefix. It shares the charge tables with
    /// FCAppService and differs by also storing file_name.
    /// </summary>
    public class PBAppService : BaseSheetAppService<PBMasterDTO, PBDetailDTO, PBOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        private ISheetNoService _sheetNoSrv;

        public PBAppService() : base(new PBValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        protected override PBMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new PBMasterDTO();
        }

        /// <summary>
        /// Approval writes only approve_flag, confirm_man and work_date; other master fields stay
        /// as stored.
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
        /// Builds the grid's totals row, always exactly one row, labelled "合计" under charge_no.
        /// </summary>
        public override List<PBDetailDTO> GetFooterDTO(List<PBDetailDTO> details)
        {
            var footerDTOs = new List<PBDetailDTO>();
            // A null or empty list yields a label-only row with a null sub_amt, so the grid shows
            // a blank total, not zero.
            if (details != null && details.Count > 0)
            {
                decimal total = 0;
                foreach (var detail in details)
                {
                    // A missing amount counts as zero. For example, 30, null and 5 total 35.
                    total += (detail.sub_amt ?? 0);
                }
                footerDTOs.Add(new PBDetailDTO()
                {
                    charge_no = "合计",
                    sub_amt = total
                });
            }

            if (footerDTOs.Count == 0)
            {
                footerDTOs.Add(new PBDetailDTO()
                {
                    charge_no = "合计"
                });
            }

            return footerDTOs;
        }

        /// <summary>
        /// The base step runs first, then sheet_amt is replaced by the sum of the lines, so the
        /// stored total always matches the saved details.
        /// </summary>
        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            // Starts at zero, not null, so the sum stays non-null. An empty detail list gives 0.
            decimal? sheetAmt = 0;
            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.sub_amt ?? 0);
            }
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it builds a new unapproved master that includes
        /// file_name.
        /// </summary>
        protected override t_fm_charge_master CreateNewMaster(PBMasterDTO dto, string operId, string branchNo)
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
                sheet_no = _sheetNoSrv.GetSheetNo("PB", branchNo),
                trans_no = "PB",
                branch_flag = branchNo,
                create_date = DateTime.Now,
                create_branch = branchNo,
                create_operid = dto.oper_id,
                file_name = dto.file_name
            };
        }

        /// <summary>
        /// Returns the server-assigned number, time_stamp, total and print count to the client.
        /// </summary>
        protected override void DealNewReturnMasterDTO(PBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.supcust_no;
        }

        protected override void DealUpdateReturnMasterDTO(PBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Saving an edit always resets approval to not approved, and file_name is overwritten from
        /// the DTO.
        /// </summary>
        protected override t_fm_charge_master CreateUpdateMaster(PBMasterDTO dto, string operId, string branchNo)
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
                approve_flag = ApproveFlag.NotApproved,
                file_name = dto.file_name
            };
        }

        protected override t_fm_charge_detail CreateDetail(string sheetNo, PBDetailDTO dto)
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
        /// Only amount and remark of existing lines are updated. Other detail columns keep their
        /// stored values.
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
        /// The total is recomputed over the whole current detail list after the base step.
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
        /// Returns null for a null DTO. Otherwise the approver is the calling operator and
        /// work_date is the current time.
        /// </summary>
        protected override t_fm_charge_master CreateApproveMaster(PBMasterDTO dto, string operId, string branchNo)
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
        /// Marks the returned DTO approved and sets the approver id and name from the caller.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(PBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
