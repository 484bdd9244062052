/*
 * Maps charge sheet DTOs to master and detail entity rows for a generic sheet service, and
 * supplies the overrides that service calls: builders for new, updated and approved masters and
 * for details, plus the column lists an update may write. It also loads a sheet's details with
 * payment names, builds a totals footer, deletes a sheet with its details, and counts prints. All
 * data access goes through the shared Repository context. SetPrintNumber and DeleteSheet call
 * SaveChanges themselves, while the builders only return new, unsaved entity objects.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class FCAppService : BaseSheetAppService<FCMasterDTO, FCDetailDTO, FCOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {

        /// <summary>
        /// 供PrintFCUC使用
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            t_fm_charge_master master = Repository.t_fm_charge_master
                .FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null count is treated as zero, so a first print stores 1 and a stored 3 becomes 4.
            master.print_num = (master.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }

        /// <summary>
        /// 应付款合计行不应该插入到CheckList集合之中
        /// 否则会对CheckList造成影响
        /// </summary>
        public override List<FCDetailDTO> GetFooterDTO(List<FCDetailDTO> details)
        {
            // Exactly one footer row is always returned, labelled with the totals text in
            // charge_no.
            List<FCDetailDTO> footers = new List<FCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sub_amt = 0;
                foreach (FCDetailDTO dto in details)
                {
                    // Null amounts count as zero, so details of 10, null and 5.5 give a footer
                    // sub_amt of 15.5.
                    sub_amt += dto.sub_amt ?? 0;
                }

                FCDetailDTO one = new FCDetailDTO();
                one.charge_no = "合计";
                one.sub_amt = sub_amt;
                footers.Add(one);
            }

            // Only reached with an empty list when details is null or empty; the footer then
            // carries the label with sub_amt left unset.
            if (footers.Count == 0)
            {
                FCDetailDTO one = new FCDetailDTO();
                one.charge_no = "合计";
                footers.Add(one);
            }

            return footers;
        }


        /// <summary>
        /// 删除多个单据之类的操作是在Controller处理的
        /// -----------
        /// Repository.SaveChanges()之前来完成
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The trimmed number is used for both lookups. The master query compares it to the
            // stored value as is.
            sheetNo = sheetNo.Trim();
            t_fm_charge_master master = Repository.t_fm_charge_master
                .FirstOrDefault(x => x.sheet_no == sheetNo);
            Repository.t_fm_charge_master.Remove(master);

            // ToList loads every detail row, so the Where and its Trim on the stored sheet_no run
            // in memory. Padded stored numbers still match the trimmed input.
            var details = Repository.t_fm_charge_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_charge_detail.RemoveRange(details);

            // One SaveChanges submits the master and detail removals together. The method returns
            // true when at least one row was affected.
            return this.Repository.SaveChanges() > 0;
        }

        protected override t_fm_charge_master CreateNewMaster(FCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_fm_charge_master master = new t_fm_charge_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.inout_flag = dto.inout_flag;
            // New sheets start internal-flagged "0", not approved, and with com_flag "0".
            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.pay_date = dto.pay_date;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            // The sheet number is generated from the "FC" prefix and the branch passed in, not
            // from the DTO.
            master.sheet_no = _sheetNoSrv.GetSheetNo("FC", branchNo);
            master.trans_no = "FC";
            master.branch_flag = branchNo;
            master.create_date = DateTime.Now;
            master.create_branch = branchNo;
            // oper_id comes from the operId argument, while create_operid is taken from the DTO.
            master.create_operid = dto.oper_id;

            return master;
        }

        protected override t_fm_charge_master CreateUpdateMaster(FCMasterDTO dto, string operId, string branchNo)
        {
            t_fm_charge_master master = new t_fm_charge_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.inout_flag = dto.inout_flag;
            // Unlike CreateNewMaster, oper_date and oper_id are copied from the DTO rather than
            // set to the current time and the caller.
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            // Each update resets the sheet to not approved.
            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        protected override t_fm_charge_detail CreateDetail(string sheetNo, FCDetailDTO dto)
        {
            // The sheet number comes from the argument, and flow_id and row_id are kept from the
            // DTO.
            t_fm_charge_detail detail = new t_fm_charge_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                charge_no = dto.charge_no,
                remark = dto.remark
            };

            return detail;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            // Only the amount and remark are listed for detail updates, so charge_no and the row
            // keys are absent here.
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>>()
            {               
                e => e.sub_amt,
                e => e.remark,
            };
        }

        /// <summary>
        /// Lists the master columns for an update. Sheet number, approval state, time stamp and
        /// creation fields are not among them.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> lt = new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>();
            lt.Add(e => e.branch_no);
            lt.Add(e => e.branch_flag);
            lt.Add(e => e.memo);
            lt.Add(e => e.sheet_amt);
            lt.Add(e => e.supcust_no);
            lt.Add(e => e.pay_date);
            lt.Add(e => e.oper_id);
            lt.Add(e => e.oper_date);
            lt.Add(e => e.inout_flag);
            return lt;
        }

        protected override t_fm_charge_master CreateApproveMaster(FCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_fm_charge_master master = new t_fm_charge_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            // Approval records the caller as confirm_man and the current time as work_date.
            // branch_flag is copied from the DTO, not the branchNo argument.
            master.confirm_man = operId;
            master.work_date = System.DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        public List<FCDetailDTO> GetDetailBySheetNo(string sheetNo)
        {
            // Left join of the sheet's details to payment info on charge_no equals pay_way. With
            // no match, charge_name falls back to the charge code. If several payment rows share a
            // pay_way, the detail appears once per match.
            var results = Repository.t_fm_charge_detail.Where(e => e.sheet_no == sheetNo)
                .GroupJoin(Repository.t_bd_payment_info, c => c.charge_no, p => p.pay_way, (c, pt) => new { c = c, pt = pt })
                .SelectMany(h => h.pt.DefaultIfEmpty(), (h, payemnt) =>
                                new FCDetailDTO()
                                {
                                    sheet_no = h.c.sheet_no,
                                    charge_no = h.c.charge_no,
                                    sub_amt = h.c.sub_amt,
                                    remark = h.c.remark,
                                    charge_name = payemnt == null ? h.c.charge_no : payemnt.pay_name
                                }).ToList();

            return results;
        }
    }
}
