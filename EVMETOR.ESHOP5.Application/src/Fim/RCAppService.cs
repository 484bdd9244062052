/*
 * Supplies the t_fm_charge_master and t_fm_charge_detail specifics for the generic sheet workflow
 * in BaseSheetAppService. It builds master entities from RCMasterDTO for new, updated and approved
 * sheets, and copies the resulting values back into the DTO after each step. On a new save the
 * master total is recomputed from the detail rows instead of being taken from the client. Creation
 * draws a fresh sheet number with the RC prefix. Update and approval build a partial master whose
 * columns are named by the property-list overrides.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RCAppService : BaseSheetAppService<RCMasterDTO, RCDetailDTO, RCOrderDTO,
        t_fm_charge_master, t_fm_charge_detail>
    {
        /// <summary>
        /// Source of new sheet numbers, read by CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Runs the base step first, then overwrites sheet_amt with the sum of the detail sub_amt
        /// values, counting a null sub_amt as 0. For sub_amt values 10, null and 5.5 the total is
        /// 15.5, and an empty list gives 0. The list itself must not be null, or the foreach
        /// throws.
        /// </summary>
        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? sumSubAmt = 0;
            foreach (var detail in details)
            {
                sumSubAmt += detail.sub_amt.GetValueOrDefault(0);
            }
            master.sheet_amt = sumSubAmt;
        }
        /// <summary>
        /// Returns null for a null DTO. Otherwise approve_flag starts as NotApproved, and oper_id
        /// is the caller's operId while create_operid comes from dto.oper_id. The sheet_no and
        /// trans_no share the RC prefix.
        /// </summary>
        protected override t_fm_charge_master CreateNewMaster(RCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new t_fm_charge_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.inout_flag = dto.inout_flag;
            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.pay_date = dto.pay_date;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            master.sheet_no = _sheetNoSrv.GetSheetNo("RC", branchNo);
            master.trans_no = "RC";
            master.branch_flag = branchNo;
            master.create_date = DateTime.Now;
            master.create_branch = branchNo;
            master.create_operid = dto.oper_id;
            master.pay_way = dto.pay_way;
            return master;
        }
        /// <summary>
        /// Echoes the generated sheet number, total and print count back to the caller after a new
        /// save.
        /// </summary>
        protected override void DealNewReturnMasterDTO(RCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.supcust_no;
            mstDTO.pay_way = master.pay_way;
        }
        /// <summary>
        /// Same echo as after a new save, except that sup_no is not copied.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(RCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
          
        }
        /// <summary>
        /// Builds a new master holding the key fields and the editable fields. Any edit sets
        /// approve_flag back to NotApproved, and oper_id comes from the DTO rather than from the
        /// caller.
        /// </summary>
        protected override t_fm_charge_master CreateUpdateMaster(RCMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_fm_charge_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.inout_flag = dto.inout_flag;
            master.oper_date = dto.oper_date;   //单据中的业务日期可以修改
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.pay_way = dto.pay_way;
            return master;
        }
        /// <summary>
        /// Names the detail columns handed to the base class for updates: only sub_amt and remark.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>>() { e => e.sub_amt, e => e.remark };
        }
        //审核
        protected override t_fm_charge_master CreateApproveMaster(RCMasterDTO dto, string operId, string branchNo)
        {
            // Approval master: confirm_man is the approving operator and work_date is the current
            // time. Here branch_flag comes from the DTO, not from branchNo.
            if (dto == null)
            {
                return null;
            }
            var master = new t_fm_charge_master()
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
            return master;
        }
        /// <summary>
        /// These three columns are exactly the ones CreateApproveMaster fills for the approval
        /// step.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>(
                    ) { e => e.approve_flag, e => e.confirm_man, e => e.work_date };
        }
        /// <summary>
        /// Reports approval back to the client; confirm_man uses operId, the same value
        /// CreateApproveMaster stored.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(RCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }



    }

}
