/*
 * Application service for cash sheets with trans code "AO", plugging mapping and approval hooks
 * into the generic BaseSheetAppService. The Create overrides turn an AOMasterDTO into a
 * t_fm_cash_master for new, updated and approved sheets, stamping fixed values such as RMB
 * currency and trans_no "AO". BeforeApprove asks the pr_get_sheet_status procedure for the sheet's
 * audit status and refuses approval for blocking statuses. DealApproveReturnMasterDTO copies the
 * approved values back onto the DTO, and GetFooterDTO builds a single totals row. The base class
 * decides when each hook runs. AODetailsDTOComparer matches detail rows by flow_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rtm {
    public partial class AOAppService : BaseSheetAppService<AOMasterDTO, AODetailDTO, AOOrderDTO, t_fm_cash_master, t_fm_cash_detail> {
        /// <summary>
        /// Created once in the constructor and used only by CreateNewMaster to issue new sheet
        /// numbers.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Hands an AOValidator to the base class together with the service's own sheet-number
        /// generator.
        /// </summary>
        public AOAppService()
            : base(new Domain.Rtm.Implement.AOValidator()) {
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
        }
        /// <summary>
        /// Returns null for a null dto. New masters always start unapproved, with com_flag "0" and
        /// an empty account_no.
        /// </summary>
        protected override t_fm_cash_master CreateNewMaster(AOMasterDTO dto, string operId, string branchNo) {
            if (dto == null) {
                return null;
            }
            t_fm_cash_master master = new t_fm_cash_master();
            master.branch_no = dto.branch_no;
            master.account_no = "";
            master.memo = dto.memo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.com_flag = "0";
            master.coin_no = "RMB";
            master.time_stamp = dto.time_stamp;
            // The number comes from the sheet-number service with prefix "AO" for the caller's
            // branchNo. branch_no comes from the dto, so the two branch values can differ.
            // branch_flag below also records the caller's branch.
            master.sheet_no = _sheetNoSrv.GetSheetNo("AO", branchNo);
            master.trans_no = "AO";
            master.order_man = dto.order_man;
            master.pay_way = dto.pay_way;
            master.branch_flag = branchNo;
            master.inout_flag = dto.inout_flag;
            master.pay_date = dto.pay_date;
            return master;
        }

        /// <summary>
        /// Returns true to allow approval, or false with err filled in. The first two characters of
        /// sheet_no are passed as the sheet type id, so a sheet_no shorter than two characters
        /// makes Substring throw. Rows are checked in order, and the first blocking row ends the
        /// check. An empty result set lets approval proceed.
        /// </summary>
        protected override bool BeforeApprove(t_fm_cash_master master, List<t_fm_cash_detail> details, string operId, string branchNo, ref String err) {
            SqlParameter[] sqlParameters = {new SqlParameter("@sheet_id", SqlDbType.VarChar,2),
                                            new SqlParameter("@sheet_no", SqlDbType.VarChar,20)       
                                               };
            sqlParameters[0].Value = master.sheet_no.Substring(0, 2);
            sqlParameters[1].Value = master.sheet_no;

            string sqlText = "exec pr_get_sheet_status @sheet_id,@sheet_no";
            var AuditTabResult_obj = Repository.Database.SqlQuery<AuditTabResult>(sqlText, sqlParameters).ToList();

            string badhsMsg = "";
            //审批标志（0：新建；1：提交审批；2：审批不通过；3：提交复核；4：已复核；5：复核不通过；6：发货）,
            string approveFlag = "";
            //审批状态（0-未提交、1-审批中、2-审批不通过、3-复核中、4-复核成功、5-复核失败）
            string auditStatus = "";
            foreach (AuditTabResult at_obj in AuditTabResult_obj) {
                // An err value of "-1" from the procedure means no approval record was found for
                // the sheet.
                badhsMsg = at_obj.err.ToString();
                approveFlag = at_obj.approve_flag.ToString();
                auditStatus = at_obj.audit_status.ToString();

                if (badhsMsg == "-1") {
                    err = "获取审批状态异常，未找到【" + master.sheet_no + "】相关审批判断信息！";
                    return false;
                }
                // Statuses 0, 1 and 5 let the check continue. Statuses 2, 3 and 4 block with a
                // message. Any other value falls through and is also passed over.
                if (auditStatus == "0") //未提交,已经保存的
                {
                    continue;
                } else if (auditStatus == "1") {//1-审批中
                    continue;
                } else if (auditStatus == "2") {//审批不通过
                    err = "审批不通过，不能进行审核！";
                    return false;
                } else if (auditStatus == "3") {//复核中
                    err = "审批还没完成，不能进行审核！";
                    return false;
                } else if (auditStatus == "4") {//4-复核成功
                    err = "审批还没完成，不能进行审核！";
                    return false;
                } else if (auditStatus == "5") {//5-复核失败
                    continue;
                }
            }

            // Reached when no row blocked, including when the procedure returned no rows.
            return true;
        }

        /// <summary>
        /// Always returns exactly one row, labelled 合计 in fee_code. With details, fee_amount is the
        /// sum of every row's fee_amount, counting null as 0: amounts 100, null and 25.5 give
        /// 125.5. For a null or empty list the row's fee_amount stays null.
        /// </summary>
        public override List<AODetailDTO> GetFooterDTO(List<AODetailDTO> details) {
            List<AODetailDTO> footer = new List<AODetailDTO>();
            if (details != null && details.Count > 0) {
                decimal? total = 0;
                foreach (AODetailDTO dto in details) {
                    total += dto.fee_amount.GetValueOrDefault(0);
                }
                var foot = new AODetailDTO();
                foot.fee_code = "合计";
                foot.fee_amount = total;

                footer.Add(foot);
            }
            // True only when details was null or empty, so the grid still gets a labelled totals
            // row.
            if (footer.Count == 0) {
                var foot = new AODetailDTO();
                foot.fee_code = "合计";
                footer.Add(foot);
            }
            return footer;
        }

        /// <summary>
        /// Keeps the dto's sheet_no instead of drawing a new number, and resets the sheet to not
        /// approved. A null dto throws NullReferenceException here.
        /// </summary>
        protected override t_fm_cash_master CreateUpdateMaster(AOMasterDTO dto, string operId, string branchNo) {
            t_fm_cash_master master = new t_fm_cash_master();
            master.sheet_no = dto.sheet_no;
            master.account_no = "";
            master.trans_no = "AO";
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.coin_no = "RMB";
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.order_man = dto.order_man;
            master.pay_way = dto.pay_way;
            master.branch_flag = branchNo;
            master.inout_flag = dto.inout_flag;
            master.pay_date = dto.pay_date;
            return master;
        }
        /// <summary>
        /// Returns null for a null dto. Only the fields needed to mark approval are set; the
        /// approver is the calling operator and work_date is now. Unlike the other builders,
        /// branch_flag comes from the dto.
        /// </summary>
        protected override t_fm_cash_master CreateApproveMaster(AOMasterDTO dto, string operId, string branchNo) {
            if (dto == null) {
                return null;
            }
            t_fm_cash_master master = new t_fm_cash_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.pay_date = dto.pay_date;
            return master;
        }
        /// <summary>
        /// Reflects the approval on the DTO returned to the client. work_date and time_stamp come
        /// from the master, and the confirming operator's id and name come from the caller.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(AOMasterDTO mstDTO, t_fm_cash_master master, string operId, string operName, string branchNo, string branchName) {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            mstDTO.pay_date = master.pay_date;
        }
    }
    /// <summary>
    /// Two detail rows are equal when their flow_id values are equal, whatever their other fields
    /// hold.
    /// </summary>
    public class AODetailsDTOComparer : IEqualityComparer<AODetailDTO> {
        public bool Equals(AODetailDTO x, AODetailDTO y) {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(AODetailDTO obj) {
            return obj.ToString().GetHashCode();
        }
    }
}
