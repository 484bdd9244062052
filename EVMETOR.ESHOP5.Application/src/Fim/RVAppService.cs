/*
 * Builds, edits, approves and deletes "RV" sheets stored in t_fm_recpay_master and
 * t_fm_recpay_detail, with the member's VipId kept as supcust_no. The overrides give the base
 * sheet service its entity builders for create, update and approve, its detail mapping for reads,
 * and the values copied back to the client. GetRvdtoBySelectedVipId offers a member's unpaid lines
 * from approved MM sheets as details, carrying each extension row's flow_id in row_id.
 * CreateDetail stores that row_id unchanged, and AfterApprove uses it to mark those extension rows
 * paid, so approved lines are not offered again. SetPrintNumber and DeleteSheet write to the
 * repository directly.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RVAppService : BaseSheetAppService<RVMasterDTO, RVDetailDTO, RVOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {
        /// <summary>
        /// Created in the constructor and used only by CreateNewMaster to draw new sheet numbers.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        public RVAppService()
            : base(new RVValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Adds one to the stored print count of the matching sheet and saves at once; for example,
        /// a count of 2 becomes 3.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            // Matches sheet_no exactly, without the trimming that DeleteSheet applies.
            var sheet = Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null print count counts as 0, so the first print stores 1.
            sheet.print_num = (sheet.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }
        /// <summary>
        /// 选中会员后带出其未付款的送奶明细（已审核 MM 单的行，t_wm_sheet_detail_extension.is_paid 未置）作为收款明细（branchNo 为空或 "ALL" 时不限分店），
        /// row_id 为扩展行 flow_id（审核后据此置已付）；该会员有未审核的收款单时只返回提示
        /// </summary>
        public List<RVDetailDTO> GetRvdtoBySelectedVipId(string vipId, string branchNo, ref string msg)
        {
            // Looks for any not yet approved RV sheet of this member. Lines on such a sheet are
            // still marked unpaid until it is approved, so they would otherwise be offered a
            // second time.
            string unapproved = Repository.t_fm_recpay_master
                .Where(m => m.supcust_no == vipId && m.trans_no == "RV" && m.approve_flag == "0").Select(m => m.sheet_no).FirstOrDefault();
            // On success msg is reset to empty, so a message left from an earlier call does not
            // reach the caller.
            msg = unapproved == null ? string.Empty
                : "会员[" + vipId.Trim() + "]存在单号为[" + unapproved.Trim() + "]的未审核单据，请先审核此单据！";
            if (unapproved != null)
            {
                return new List<RVDetailDTO>();
            }
            // A null branch is treated as empty, and surrounding spaces are removed before the
            // comparison below.
            string branch = (branchNo ?? string.Empty).Trim();
            // Joins each extension row to its sheet line by flow_id and to that line's master by
            // sheet_no. is_paid != true keeps rows where the flag is false or null. The branch
            // test is a prefix match, so "01" also takes branch "0101". Results run oldest first,
            // with flow_id breaking ties on the same oper_date.
            var lines = (from e in Repository.t_wm_sheet_detail_extension
                         join d in Repository.t_wm_sheet_detail on e.flow_id equals d.flow_id
                         join m in Repository.t_wm_sheet_master on d.sheet_no equals m.sheet_no
                         where e.vip_card_id == vipId && e.is_paid != true && m.trans_no == "MM" && m.approve_flag == "1"
                             && (branch == "" || branch == "ALL" || m.branch_no.StartsWith(branch))
                         orderby m.oper_date, e.flow_id
                         select new { e.flow_id, m.sheet_no, m.branch_no, m.oper_date, d.memo, amt = d.sub_amt ?? 0 }).ToList();
            // should_amt and not_amt both start at the full line amount, and discount starts at 1.
            // row_id holds the extension flow_id cast to int, which AfterApprove turns back into a
            // decimal to find the same row.
            return lines.Select(l => new RVDetailDTO
            {
                row_id = (int)l.flow_id,
                voucher_no = l.sheet_no,
                branch_no = l.branch_no,
                chr_selected = "",
                memo = l.memo,
                should_amt = l.amt,
                not_amt = l.amt,
                discount = 1,
                review_date = l.oper_date
            }).ToList();
        }

        protected override RVMasterDTO GetMasterDTO(t_fm_recpay_master master)
        {
            RVMasterDTO mstDTO = new RVMasterDTO();
            return mstDTO;
        }

        protected override List<RVDetailDTO> GetDetailDTO(IQueryable<t_fm_recpay_detail> details)
        {
            // not_amt is recomputed from the stored amounts instead of being read; for example,
            // 100 - 30 - 10 gives 60. If any of the three is null, the difference is null and
            // becomes 0. memo is read back from other1, where CreateDetail stores it.
            return details.Select(p => new RVDetailDTO
            {
                flow_id = p.flow_id,
                row_id = p.row_id,
                voucher_no = p.voucher_no,
                sheet_amt_native = p.sheet_amt_native,
                sheet_no = p.sheet_no,
                chr_selected = p.chr_selected,
                other_amt = p.other_amt ?? 0,
                other2 = p.other2,
                other3 = p.other3,
                num1 = p.num1 ?? 0,
                num2 = p.num2 ?? 0,
                branch_no = p.branch_no,
                not_amt = (p.sheet_amt- p.sheet_amt_native- p.other_amt)??0,
                discount = p.discount ?? 0,
                sheet_amt = p.sheet_amt ?? 0,
                memo = p.other1,
                ck_chr_selected = p.chr_selected,
                ck_sheet_amt = p.sheet_amt ?? 0
            }).ToList();
        }
        /// <summary>
        /// Removes the master and its details and commits both in one SaveChanges call. err is not
        /// written.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            Repository.t_fm_recpay_master.RemoveRange(Repository.t_fm_recpay_master.Where(x => x.sheet_no == sheetNo));
            // Every detail row is loaded, then filtered in memory on the trimmed sheet_no, so
            // stored values with padding still match. The master lookup above compares the trimmed
            // number exactly.
            var detail = Repository.t_fm_recpay_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_detail.RemoveRange(detail);
            // Returns true when at least one row was written.
            return Repository.SaveChanges()>0;
        }
        /// <summary>
        /// Builds a new unapproved master. sheet_amt is not set here.
        /// </summary>
        protected override t_fm_recpay_master CreateNewMaster(RVMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields no master, and no sheet number is drawn.
            if (dto == null)
            {
                return null;
            }

            t_fm_recpay_master sheetMst = new t_fm_recpay_master();
            sheetMst.memo = dto.memo;
            sheetMst.supcust_no = dto.VipId;
            sheetMst.is_internal = "0";
            sheetMst.approve_flag = ApproveFlag.NotApproved;
            sheetMst.oper_date = DateTime.Now;
            sheetMst.oper_id = operId;
            sheetMst.com_flag = "0";
            sheetMst.time_stamp = dto.time_stamp;
            // The number is drawn from the "RV" sequence of the operating branch. branch_flag
            // holds that branch, while other2 keeps the branch chosen on the DTO.
            sheetMst.sheet_no = _sheetNoSrv.GetSheetNo("RV", branchNo);
            sheetMst.trans_no = "RV";
            sheetMst.branch_flag = branchNo;
            sheetMst.create_date = DateTime.Now;
            sheetMst.other2 = dto.branch_no;
            // create_operid comes from the DTO, while oper_id above is the calling operator.
            sheetMst.create_operid = dto.oper_id;
            sheetMst.pay_way = dto.pay_way;
            return sheetMst;
        }

        /// <summary>
        /// Copies the stored number, time stamp, amount and print count back to the client, with
        /// the caller as operator. CreateUpdateMaster stored dto.oper_id as oper_id instead.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(RVMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Builds a detached master that carries only the editable fields, keyed by the DTO's
        /// sheet_no.
        /// </summary>
        protected override t_fm_recpay_master CreateUpdateMaster(RVMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_master sheetMst = new t_fm_recpay_master();
            sheetMst.sheet_no = dto.sheet_no;
            sheetMst.branch_flag = branchNo;
            sheetMst.memo = dto.memo;
            sheetMst.supcust_no = dto.VipId;
            sheetMst.pay_way = dto.pay_way;
            sheetMst.oper_date = dto.oper_date;
            sheetMst.oper_id = dto.oper_id;
            sheetMst.time_stamp = dto.time_stamp;
            // Saving an edit puts the sheet back to not approved. sheet_amt is left unset here;
            // BeforeUpdateSave fills it from the details.
            sheetMst.approve_flag = ApproveFlag.NotApproved;
            sheetMst.other2 = dto.branch_no;
            return sheetMst;
        }

        /// <summary>
        /// Stores row_id unchanged, so it keeps the extension flow_id that GetRvdtoBySelectedVipId
        /// placed there. AfterApprove relies on it. should_amt and not_amt are not stored, and
        /// not_amt is derived again when details are read.
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, RVDetailDTO dto)
        {
            t_fm_recpay_detail recDetail = new t_fm_recpay_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt_native,
                other1 = dto.memo,
                other2 = dto.other2,
                other3 = dto.other3,
                chr_selected=dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.num1,
                num2 = dto.num2
            };
            return recDetail;
        }

        /// <summary>
        /// Lists, as property expressions, the seven master columns an update is given to write.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_fm_recpay_master, object>>> properties = new List<Expression<Func<t_fm_recpay_master, object>>>();
            properties.Add(e => e.branch_flag);
            properties.Add(e => e.memo);
            properties.Add(e => e.other1);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.pay_way);
            properties.Add(e => e.oper_id);
            properties.Add(e => e.oper_date);
            return properties;
        }
        /// <summary>
        /// Builds a master that carries the approval fields. A null DTO yields null.
        /// </summary>
        protected override t_fm_recpay_master CreateApproveMaster(RVMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_fm_recpay_master sheetMst = new t_fm_recpay_master();
            sheetMst.sheet_no = dto.sheet_no;
            sheetMst.branch_flag = branchNo;
            sheetMst.pay_way = dto.pay_way;
            sheetMst.supcust_no = dto.VipId;
            sheetMst.time_stamp = dto.time_stamp;
            // The approver is the calling operator, stamped with the current time.
            sheetMst.confirm_man = operId;
            sheetMst.work_date = DateTime.Now;
            sheetMst.approve_flag = ApproveFlag.Approved;
            sheetMst.other2 = dto.branch_no;
            return sheetMst;
        }

        protected override void DealApproveReturnMasterDTO(RVMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            // Uses the calling operator, the same value CreateApproveMaster stored as confirm_man.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            // Flags the returned DTO as approved, so the client can reflect the new state.
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Marks settlement rows paid. Each detail's row_id is matched against the extension
        /// table's flow_id, not its own flow_id. With no details the Contains list is empty, so
        /// nothing is marked.
        /// </summary>
        protected override bool AfterApprove(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo, ref string err)
        {
            // row_id is cast to decimal? so Contains compares it against the extension flow_id
            // type. For example, a detail with row_id 1052 selects the extension row whose flow_id
            // is 1052.
            var flowIds = details.Select(u => (decimal?)u.row_id);
            List<t_wm_sheet_detail_extension> settles = Repository.t_wm_sheet_detail_extension.Where(u => flowIds.Contains(u.flow_id)).ToList();
            // Rows already flagged are set to true again, which leaves them unchanged.
            settles.ForEach(u => u.is_paid = true);
            Repository.Update<t_wm_sheet_detail_extension>(settles);
            // These rows are saved here, before the base approval logic runs, so that save does
            // not depend on what the base call returns.
            Repository.Save();
            // The result of the base approval logic becomes this method's result.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
    }
}
