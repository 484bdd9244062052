/*
 * Maps sheets of the t_fm_charge tables between NGMasterDTO/NGDetailDTO and their entities through
 * BaseSheetAppService hooks, in the same shape as LYAppService. Create methods build master and
 * detail entities for new, updated and approved sheets. The Deal...ReturnMasterDTO methods copy
 * server-set values onto the returned DTO. None of the Create methods set the master's sheet_amt;
 * BeforeNewSave and BeforeUpdateSave set it to the sum of the details' sub_amt, and GetFooterDTO
 * builds the same sum for a footer row.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class NGAppService : BaseSheetAppService<NGMasterDTO, NGDetailDTO, NGOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        private ISheetNoService _sheetNoSrv;
        public NGAppService()
            : base(new HBValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        protected override NGMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new NGMasterDTO();
        }

        protected override List<Expression<Func<t_fm_charge_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_fm_charge_master, object>>> properties = new List<Expression<Func<t_fm_charge_master, object>>>{
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
                            };

            return
                properties;
        }

        /// <summary>
        /// Always returns exactly one footer row with the fixed label in charge_no. Its sub_amt is
        /// the sum of the details' sub_amt with null counted as 0; for example, 10, null and 5.5
        /// give 15.5. For a null or empty list, sub_amt is left null.
        /// </summary>
        public override List<NGDetailDTO> GetFooterDTO(List<NGDetailDTO> details)
        {
            List<NGDetailDTO> footerDetails = new List<NGDetailDTO>();
            
            if (details != null && details.Count > 0)
            {
                decimal subSheetAmount = 0;
                foreach (var d in details)
                {
                    subSheetAmount += d.sub_amt.GetValueOrDefault(0);
                }

                NGDetailDTO f = new NGDetailDTO();
                f.charge_no = "合计";
                f.sub_amt = subSheetAmount;
                footerDetails.Add(f);
            }

            // Reached with an empty list only when details was null or empty, so a footer row is
            // still returned.
            if (footerDetails.Count == 0)
            {
                NGDetailDTO f = new NGDetailDTO();
                f.charge_no = "合计";
                footerDetails.Add(f);
            }

            return footerDetails;
        }

        /// <summary>
        /// Runs the base step first, then overwrites sheet_amt with the detail sum. details must
        /// not be null, and an empty list gives 0. Because sheetAmt starts at 0 rather than null,
        /// the sum stays non-null.
        /// </summary>
        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);

            decimal? sheetAmt = new decimal?(0);
            foreach (var d in details)
            {
                sheetAmt += d.sub_amt.GetValueOrDefault(0);
            }

            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// Builds the master for a new sheet; a null DTO yields null. oper_id takes the operId
        /// argument while create_operid takes dto.oper_id. is_internal and com_flag are fixed at
        /// "0", and sheet_amt is not set here because BeforeNewSave sets it from the details.
        /// </summary>
        protected override t_fm_charge_master CreateNewMaster(NGMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_fm_charge_master hm = new t_fm_charge_master()
            {
                branch_no = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                inout_flag = dto.inout_flag,
                is_internal = "0",
                approve_flag = ApproveFlag.NotApproved,
                oper_date = DateTime.Now,
                oper_id = operId,
                pay_date = dto.pay_date,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("NG", branchNo),
                trans_no = "NG",
                branch_flag = branchNo,
                create_date = DateTime.Now,
                create_branch = branchNo,
                create_operid = dto.oper_id
            };
            return hm;
        }

        /// <summary>
        /// Returns the generated sheet_no, the summed sheet_amt, print_num and time_stamp from the
        /// master, plus the operator id and name from the arguments.
        /// </summary>
        protected override void DealNewReturnMasterDTO(NGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.supcust_no;
        }

        protected override void DealUpdateReturnMasterDTO(NGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Unlike LYAppService, this keeps the DTO's oper_date rather than stamping the current
        /// time. approve_flag goes back to NotApproved, and sheet_amt is set in BeforeUpdateSave.
        /// </summary>
        protected override t_fm_charge_master CreateUpdateMaster(NGMasterDTO dto, string operId, string branchNo)
        {
            t_fm_charge_master hm = new t_fm_charge_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = branchNo,
                branch_flag = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                pay_date = dto.pay_date,
                inout_flag = dto.inout_flag,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
            };
            return hm;
        }

        /// <summary>
        /// sub_amt is copied as-is, so a null stays null in the row; both sums count it as 0.
        /// </summary>
        protected override t_fm_charge_detail CreateDetail(string sheetNo, NGDetailDTO dto)
        {
            t_fm_charge_detail bd = new t_fm_charge_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                charge_no = dto.charge_no,
                remark=dto.remark
            };
            return bd;
        }

        /// <summary>
        /// Only sub_amt and remark are listed for updated detail rows; charge_no is not.
        /// </summary>
        protected override List<Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_fm_charge_detail, object>>> detailProps = new List<Expression<Func<t_fm_charge_detail, object>>>{
                 e =>e.sub_amt,
                 e =>e.remark
            };
            return detailProps;
        }

        /// <summary>
        /// The total is taken over the full details list, not over the added, updated or deleted
        /// subsets.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // As in the new-sheet sum, a null sub_amt is counted as 0.
            decimal? sheetAmt = new decimal?(0);
            foreach (var d in details)
            {
                sheetAmt += d.sub_amt.GetValueOrDefault(0);
            }
            master.sheet_amt = sheetAmt;
        }


        /// <summary>
        /// Builds the approval master; a null DTO yields null. confirm_man is the operId argument,
        /// work_date is the current time, and approve_flag becomes Approved.
        /// </summary>
        protected override t_fm_charge_master CreateApproveMaster(NGMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_fm_charge_master hm = new t_fm_charge_master()
            {
                sheet_no = dto.sheet_no,
                branch_no =  dto.branch_no,
                branch_flag = dto.branch_flag,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                pay_date = dto.pay_date,
                approve_flag = ApproveFlag.Approved,
            };
            return hm;
        }

        /// <summary>
        /// Sets isApproved and echoes the approver id and name, work_date and time_stamp back to
        /// the caller.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(NGMasterDTO mstDTO, t_fm_charge_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
