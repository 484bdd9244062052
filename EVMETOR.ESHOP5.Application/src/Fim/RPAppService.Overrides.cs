/*
 * Adds the sheet-specific logic to a generic master/detail sheet service over t_fm_recpay_master
 * and t_fm_recpay_detail. It increments a sheet's print counter, lists sheets with branch,
 * supplier/customer and operator names joined in, and deletes a sheet's master and detail rows in
 * one save. It overrides the base save hooks so that detail currency and the master total are
 * derived from the details, and it loads open flow lines for a chosen supplier/customer. Two
 * branch lookups apply the same sequence of filters: login branch, area, chain-store type and
 * trade-type lists. Both then left-join each branch to its apply branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RPAppService : BaseSheetAppService<RPMasterDTO, RPDetailDTO, RPOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {
        #region constructor and local members

        #endregion

        /// <summary>
        /// Treats a null print_num as 0, so the first print stores 1. An unknown sheetNo leaves
        /// master null, and the increment then throws.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            var master = Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            master.print_num = master.print_num.GetValueOrDefault() + 1;
            Repository.SaveChanges();
        }

        /// <summary>
        /// The repository applies the caller's filters, paging and a default oper_date ordering,
        /// and fills total. The page is then projected to DTOs by GetOrderDTO and optionally
        /// reordered by orderBy.
        /// </summary>
        public List<RPOrderDTO> GetOrders(List<Expression<Func<t_fm_recpay_master, bool>>> wheres, int? pageIndex, int? pageSize,
            Expression<Func<RPOrderDTO, dynamic>> orderBy, bool asc, out int total, string CurrentBranchNo, string CurrentOperId)
        {
            // A null pageIndex or pageSize is accepted; a pageIndex of 0 is valid, but a pageSize
            // must be at least 1.
            if (pageIndex != null && pageIndex < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var list = new List<RPOrderDTO>();
            var sheetMstList = Repository.Query(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);
            var orderDTO = GetOrderDTO(sheetMstList, CurrentBranchNo, CurrentOperId);
            if (orderBy != null)
            {
                // The key is a dynamic expression over the DTO, so sorting happens on the
                // projected query rather than on the entity.
                if (asc) orderDTO = orderDTO.OrderBy(orderBy);
                else orderDTO = orderDTO.OrderByDescending(orderBy);
            }
            var ordersList = orderDTO.ToList();
            if (ordersList != null && ordersList.Count > 0) list.AddRange(ordersList);
            return list;
        }

        /// <summary>
        /// 单据列表：带出机构（制单机构）、往来单位、制单人和审核人的名称
        /// </summary>
        private IQueryable<RPOrderDTO> GetOrderDTO(IQueryable<t_fm_recpay_master> masters, string currentBranchNo, string currentOperId)
        {
            // Each from…DefaultIfEmpty is a left join, so a master with no matching branch,
            // supplier/customer or operator still appears, with that name left null. The branch is
            // matched on branch_flag, and the operator table is joined twice: once for the creator
            // (oper_id) and once for the approver (confirm_man).
            return from m in masters
                   from b in Repository.t_bd_branch_info.Where(e => e.branch_no == m.branch_flag).DefaultIfEmpty()
                   from s in Repository.t_bd_supcust_info.Where(e => e.supcust_no == m.supcust_no).DefaultIfEmpty()
                   from o in Repository.t_sys_operator.Where(e => e.oper_id == m.oper_id).DefaultIfEmpty()
                   from c in Repository.t_sys_operator.Where(e => e.oper_id == m.confirm_man).DefaultIfEmpty()
                   select new RPOrderDTO
                   {
                       // approved is true only for approve_flag "1"; any other value, including
                       // null, reads as not approved.
                       sheet_no = m.sheet_no,
                       approved = m.approve_flag == "1",
                       branch_name = b.branch_name,
                       sheet_amt = m.sheet_amt,
                       oper_name = o.oper_name,
                       oper_date = m.oper_date,
                       confirm_manName = c.oper_name,
                       memo = m.memo,
                       sup_name = s.sup_name
                   };
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // A null sheetNo throws here. The trimmed value is used for both the master and the
            // detail match.
            sheetNo = sheetNo.Trim();
            var x = Repository.t_fm_recpay_master;
            // The master rows are selected by exact match on the trimmed number in the database;
            // they are only marked for removal until SaveChanges.
            x.RemoveRange(x.Where(e => e.sheet_no == sheetNo));
            // The whole detail table is loaded into memory and then filtered with Trim on each
            // row. This lets detail sheet numbers that carry padding still match the trimmed key.
            var y = Repository.t_fm_recpay_detail.ToList().Where(d => d.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_detail.RemoveRange(y);
            // Master and detail removals are committed together. The method returns true when at
            // least one row was deleted, and false when nothing matched.
            return Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            // The base hook runs first; the total and coin_no below are then set from the details
            // it was given.
            base.BeforeNewSave(master, details, operId, branchNo);

            // Each detail takes the master's pay_way as coin_no, and the master total is the sum
            // of the detail amounts with null read as 0. For example, details of 100, null and
            // 25.5 give 125.5, and an empty list gives 0.
            Decimal? footerAmount = default(Decimal);
            foreach (t_fm_recpay_detail current in details)
            {
                current.coin_no = master.pay_way;
                footerAmount = footerAmount + current.sheet_amt.GetValueOrDefault();
            }
            master.sheet_amt = footerAmount;
        }

        /// <summary>
        /// Copies the values fixed during the new save back to the returned DTO: sheet number,
        /// timestamp, total, print count and pay way. The operator fields come from the current
        /// operator arguments, and sup_no is taken from supcust_no.
        /// </summary>
        protected override void DealNewReturnMasterDTO(RPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.sup_no = master.supcust_no;
        }

        /// <summary>
        /// Lists the master columns handed to the base update. sheet_no, supcust_no and
        /// approve_flag are not among them.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, dynamic>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_master, dynamic>>>
            {
                e => e.branch_flag,
                e => e.memo,
                e => e.other1,
                e => e.sheet_amt,
                e => e.pay_way,
                e => e.oper_id,
                e => e.oper_date,
            };
        }

        protected override void BeforeUpdateSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // The sum uses the nullable amounts directly, so any detail with a null sheet_amt
            // makes the lifted addition null. For example, 100 and null give a null master total,
            // unlike in BeforeNewSave.
            Decimal? footerAmount = default(Decimal);
            foreach (t_fm_recpay_detail current in details)
            {
                current.coin_no = master.pay_way;
                footerAmount = footerAmount + current.sheet_amt;
            }
            // updatedDetails also get the master's pay_way, whether or not its entries are the
            // same objects as those in details.
            updatedDetails.ForEach(d => d.coin_no = master.pay_way);
            master.sheet_amt = footerAmount;
        }

        /// <summary>
        /// 选中往来单位后带出其未结清的往来流水作为收付款明细；该单位有未审核的收付款单时只返回提示
        /// </summary>
        public List<RPDetailDTO> GetRPDTOBySelectedSupcustNo(string supcustNo, string branchNo, ref string msg, string currentOperId,
            string currentBranchNo, string tradeType, bool isArea, string areaNo, bool isBranchLeague, string branchHeader)
        {
            // Looks for any sheet of trans_no "RP" for this supplier/customer whose approve_flag
            // is "0"; unapproved is null when none exists.
            string unapproved = Repository.t_fm_recpay_master
                .Where(m => m.supcust_no == supcustNo && m.trans_no == "RP" && m.approve_flag == "0").Select(m => m.sheet_no).FirstOrDefault();
            // msg is always set from OpenFlowLine, on both the blocked and the normal path.
            msg = OpenFlowLine.UnapprovedSheetMessage(supcustNo, unapproved);
            if (unapproved != null)
            {
                // While an unapproved sheet exists, no lines are offered, so the caller gets an
                // empty list and the message.
                return new List<RPDetailDTO>();
            }
            return OpenFlowLine.Lines<RPDetailDTO>(Repository, supcustNo, branchNo, null, null);
        }

        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
            {
                // Reads the system setting adm_customer_type; its value "1" widens the
                // login-branch filter below.
                var purchaseType = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3");
            // A blank id returns null rather than an empty list, and a null id throws.
            if (string.IsNullOrEmpty(id.Trim())) return null;
                // Starts from branches that are not closed (IsClose other than "1") and whose
                // number contains the trimmed id.
                var source = from b in Repository.t_bd_branch_info
            where b.IsClose != "1" && b.branch_no.Contains(id.Trim())
            select b;
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    source = source.Where(b => b.branch_clsno == areaNo.Trim());
                    // The numbers of trade-type "1" branches are loaded into memory, so the
                    // Contains checks below compare each branch's first four characters against
                    // that list.
                    var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        case "1":
                            // Chain-store type "1" keeps branches headed by "0000" that are not
                            // trade type "1" and whose four-character prefix is not a trade-type
                            // "1" branch. Type "0" keeps headed-by-"0000" branches or those under
                            // such a prefix. Any other value adds no filter.
                            source = source.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        case "0":
                            source = source.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                    }
                }
                else
                {
                    // A login branch other than "0000" sees only numbers starting with its own
                    // four characters. For example, login "0102" matches "0102" and "010201".
                    if (branchNo.Trim() != "0000")
                    {
                        // With login trade type "1" and setting value "1", branches whose
                        // branch_header is the login branch are kept as well.
                        if (loginTradeType == "1" && purchaseType == "1")
                        {
                            source = source.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim() || b.branch_header == branchNo.Trim());
                        }
                        else
                        {
                            source = source.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                        }
                    }
                    else if (currentOperId != "1001")
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                source = source.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                source = source.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }                      
                    }
                }

                if (!string.IsNullOrEmpty(tradeType))
                {
                    // tradeType is a pipe-separated whitelist; for example, "2|5" keeps trade
                    // types "2" and "5" only.
                    var arr = tradeType.Split('|').ToList();
                    source = source.Where(s => arr.Contains(s.trade_type));
                }
                if (!string.IsNullOrEmpty(filterTradeType))
                {
                    // filterTradeType is a pipe-separated blacklist, applied after the whitelist.
                    var arr = filterTradeType.Split('|').ToList();
                    source = source.Where(s => !arr.Contains(s.trade_type));
                }
                // The check is a substring test, so any list containing the character "5" triggers
                // it. The self-join on branch_no drops trade types "8" and "6" and orders by
                // branch number.
                if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
                {
                    var y = source.Join(Repository.t_bd_branch_info, b => b.branch_no, b1 => b1.branch_no, (b, b1) => new { b, b1}).Where(e => e.b1.trade_type != "8" && e.b1.trade_type != "6").OrderBy(e => e.b.branch_no).Select(e => e.b);
                    source = y;
                }
                // res holds only branches whose own apply_branch_no is set.
                var res = from s in Repository.t_bd_branch_info
                          where s.apply_branch_no != "" && s.apply_branch_no != null
                          select s;
                // Left join on apply_branch_no against res: apply_branch_no and apply_branch_name
                // stay null when no branch in res has that number.
                var row = source.GroupJoin(res, p => p.apply_branch_no, b => b.branch_no, (p, left1) => new { p, left1 })
                   .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
                   {
                       id = h.p.branch_no,
                       name = h.p.branch_name,
                       man = h.p.branch_man,
                       tel = h.p.branch_tel,
                       apply_branch_no = l1.branch_no, 
                       apply_branch_name = l1.branch_name
                   });
                return row.ToList();
            }

        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId,string chainStoreType="0")
            {
                // Reads the system setting adm_customer_type; values "1" and "2" change the
                // login-branch filtering below.
                var purchaseType = _sysSetSrv.GetSystemValByVarId("adm_customer_type","3");
                // Overwritten by the count further down before the method returns.
                total = 1;
                var row = from b in Repository.t_bd_branch_info
                          where b.IsClose != "1"
                          select b;
                // The search text matches either the branch number or the branch name as a
                // substring.
                if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                {
                    row = row.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
                }
                // clsNo keeps branches whose class number starts with it.
                if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
                {
                    row = row.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
                }
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    // The area filter compares the first areaNo.Length characters of branch_clsno,
                    // so it keeps branches whose class number starts with areaNo.
                    row = row.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                    var chainStoreBranches = Repository.t_bd_branch_info.Where(e=>e.trade_type== "1").Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        case "1":
                            row = row.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        case "0":
                            row = row.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                    }
                }
                else
                {
                // Same login-branch prefix rule as in QueryBranchById; for example, login "0102"
                // keeps "0102…" numbers.
                if (loginBranchNo.Trim() != "0000")
                    {
                        if (loginTradeType == "1" && purchaseType == "1")
                        {
                            row = row.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                        }
                        else
                        {
                            row = row.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }                
                    }
                    else if (currentOperId != "1001")
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                row = row.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                row = row.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                        // For head-office logins with setting value "2", the chain-store result is
                        // further limited to numbers starting with the login branch's four
                        // characters.
                        if (purchaseType=="2")
                        {
                            row = row.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
                if (!string.IsNullOrEmpty(contrainTradeTypes))
                {
                    var arr = contrainTradeTypes.Split('|').ToList();
                    row = row.Where(s => arr.Contains(s.trade_type));
                }
                if (!string.IsNullOrEmpty(filterTradeTypes))
                {
                    var arr = filterTradeTypes.Split('|').ToList();
                    // Excluded trade types are applied by joining on trimmed branch numbers
                    // against the branches not of those types, rather than by filtering row
                    // directly.
                    var y = Repository.t_bd_branch_info.Where(t => !arr.Contains(t.trade_type)); 
                    row = row.Join(y, q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
                }
                var res = from s in Repository.t_bd_branch_info
                          where s.apply_branch_no != "" && s.apply_branch_no != null
                          select s;
                // Same left join as in QueryBranchById: the apply branch is looked up only among
                // branches that themselves have an apply_branch_no.
                var row1 = row.GroupJoin(res, t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t, left1 })
                       .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
                 {
                     id = h.t.branch_no,
                     name = h.t.branch_name,
                     man = h.t.branch_man,
                     tel = h.t.branch_tel,
                     apply_branch_no = l1.branch_no,
                     apply_branch_name = l1.branch_name
                 });
                // total counts every match before paging.
                total = row1.Count();
                if (pageIndex != null && pageSize != null)
                {
                    // pageIndex is 1-based here, with ordering by id. For example, pageIndex 3 and
                    // pageSize 20 skip 40 rows and take 20. When either value is null, the full
                    // list is returned.
                    row1 = row1.OrderBy(i => i.id).Skip(((int)pageSize * ((int)pageIndex - 1))).Take((int)pageSize);
                }
                return row1.ToList();
            }
    }
}
