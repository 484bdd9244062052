/*
 * Maps sheets of the t_fm_sup_rebate tables between LYMasterDTO/LYDetailDTO and the
 * t_fm_sup_rebate_master/t_fm_sup_rebate_detail entities by overriding hooks of
 * BaseSheetAppService. For new, updated and approved sheets a Create method builds a fresh master
 * entity from the DTO. A matching Deal...ReturnMasterDTO method then copies generated or
 * server-set values back onto the DTO returned to the caller. GetMasterApproveProperties and
 * GetDetailUpdateProperties give the base class lists of entity columns for approval and for
 * updated detail rows.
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
    public class LYAppService : BaseSheetAppService<LYMasterDTO, LYDetailDTO, LYOrderDTO, t_fm_sup_rebate_master, t_fm_sup_rebate_detail>
    {
        /// <summary>
        /// Sheet-number service created in the constructor; CreateNewMaster asks it for a new
        /// number under the "LY" code and the given branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        public LYAppService()
            : base(new LYValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        protected override LYMasterDTO GetMasterDTO(t_fm_sup_rebate_master master)
        {
            return new LYMasterDTO();
        }

        /// <summary>
        /// The list matches three of the columns that CreateApproveMaster sets: approve_flag,
        /// confirm_man and work_date.
        /// </summary>
        protected override List<Expression<Func<t_fm_sup_rebate_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_fm_sup_rebate_master, object>>> properties = new List<Expression<Func<t_fm_sup_rebate_master, object>>>{
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
                            };

            return
                properties;
        }


        protected override void BeforeNewSave(t_fm_sup_rebate_master master, List<t_fm_sup_rebate_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Builds the master row for a new sheet; a null DTO yields null. Each call asks the
        /// sheet-number service for a number, and approve_flag starts as NotApproved. oper_id and
        /// create_operid come from the DTO, while branch_no, branch_flag and create_branch all take
        /// the branchNo argument.
        /// </summary>
        protected override t_fm_sup_rebate_master CreateNewMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_fm_sup_rebate_master hm = new t_fm_sup_rebate_master()
            {
                branch_no = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                inout_flag = dto.inout_flag,
                sup_addr = dto.sup_addr,
                sup_acct_back = dto.sup_acct_back,
                sup_acct_no = dto.sup_acct_no,
                sup_tax_no = dto.sup_tax_no,
                work_date = dto.work_date,
                pay_date = dto.pay_date,
                notax_amt = dto.notax_amt,
                tax_amt = dto.tax_amt,
                sum_amount = dto.sum_amount,
                approve_flag = ApproveFlag.NotApproved,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("LY", branchNo),
                trans_no = "LY",
                branch_flag = branchNo,
                create_date = DateTime.Now,
                create_branch = branchNo,
                create_operid = dto.oper_id
            };
            return hm;
        }

        /// <summary>
        /// Fills the returned DTO with the generated sheet_no, the master's time_stamp and
        /// supcust_no (as sup_no), and the operator id and name from the arguments.
        /// </summary>
        protected override void DealNewReturnMasterDTO(LYMasterDTO mstDTO, t_fm_sup_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sup_no = master.supcust_no;
        }

        /// <summary>
        /// Unlike the new-sheet variant, this also echoes the supplier fields and the three amounts
        /// from the master, mapping supcust_no back to sup_no.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(LYMasterDTO mstDTO, t_fm_sup_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sup_addr = master.sup_addr;
            mstDTO.sup_acct_back = master.sup_acct_back;
            mstDTO.sup_acct_no = master.sup_acct_no;
            mstDTO.sup_no = master.supcust_no;
            mstDTO.sup_tax_no = master.sup_tax_no;
            mstDTO.sum_amount = master.sum_amount;
            mstDTO.tax_amt = master.tax_amt;
            mstDTO.notax_amt = master.notax_amt;
        }

        /// <summary>
        /// Rebuilds the master from the DTO for an update. sheet_no comes from the DTO, oper_date
        /// is reset to the current time, and approve_flag goes back to NotApproved; the create_*
        /// columns are not set here.
        /// </summary>
        protected override t_fm_sup_rebate_master CreateUpdateMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            t_fm_sup_rebate_master hm = new t_fm_sup_rebate_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = branchNo,
                branch_flag = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                inout_flag = dto.inout_flag,
                sup_addr = dto.sup_addr,
                sup_acct_back = dto.sup_acct_back,
                sup_acct_no = dto.sup_acct_no,
                sup_tax_no = dto.sup_tax_no,
                work_date = dto.work_date,
                pay_date = dto.pay_date,
                notax_amt = dto.notax_amt,
                tax_amt = dto.tax_amt,
                sum_amount = dto.sum_amount,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
            };
            return hm;
        }

        /// <summary>
        /// Builds one detail row under the given sheet number. The five amount fields default to 0
        /// when the DTO leaves them null, so a null sale_qty becomes 0. tax is copied as-is and may
        /// stay null, and the detail's branch_no is stored in the other2 column.
        /// </summary>
        protected override t_fm_sup_rebate_detail CreateDetail(string sheetNo, LYDetailDTO dto)
        {
            t_fm_sup_rebate_detail hd = new t_fm_sup_rebate_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                sale_qty = dto.sale_qty==null?0:dto.sale_qty,
                sale_amount = dto.sale_amount == null ? 0 : dto.sale_amount,
                ac_amount = dto.ac_amount==null ? 0 : dto.ac_amount,
                sup_ly_rate = dto.sup_ly_rate == null ? 0 : dto.sup_ly_rate,
                sup_ly_amount = dto.sup_ly_amount == null ? 0 : dto.sup_ly_amount,
                item_subno = dto.item_subno,
                other2 = dto.branch_no,
                 tax = dto.tax,
            };
            return hd;
        }

        /// <summary>
        /// Columns listed for updated detail rows; sheet_no, flow_id and row_id are not among them.
        /// </summary>
        protected override List<Expression<Func<t_fm_sup_rebate_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_fm_sup_rebate_detail, object>>> detailProps = new List<Expression<Func<t_fm_sup_rebate_detail, object>>>{
                 e=>e.item_no,
                 e=> e.sale_qty,
                 e=> e.sale_amount,
                 e=> e.ac_amount,
                 e=> e.sup_ly_rate,
                 e=> e.sup_ly_amount,
                 e=>e.item_subno,
                 e=>e.other2,
                 e =>e.tax,
            };
            return detailProps;
        }

        protected override void BeforeUpdateSave(t_fm_sup_rebate_master master, List<t_fm_sup_rebate_detail> details, List<t_fm_sup_rebate_detail> addedDetails, List<t_fm_sup_rebate_detail> deletedDetails, List<t_fm_sup_rebate_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }


        /// <summary>
        /// Builds the approval master; a null DTO yields null. confirm_man is the operId argument
        /// and work_date is the current time, neither taken from the DTO, and approve_flag becomes
        /// Approved.
        /// </summary>
        protected override t_fm_sup_rebate_master CreateApproveMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_fm_sup_rebate_master hm = new t_fm_sup_rebate_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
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
        /// Reports the approval back: work_date and time_stamp come from the master, the approver
        /// id and name from the arguments, and isApproved is set to true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(LYMasterDTO mstDTO, t_fm_sup_rebate_master master, string operId,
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
