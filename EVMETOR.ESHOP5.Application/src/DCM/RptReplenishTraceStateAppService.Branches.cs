/*
 * Builds the branch lists for the branch picker of the replenishment trace report as Entity
 * Framework queries over t_bd_branch_info, which run only at the final ToList or Count. Both
 * methods share one pattern: start from branches whose IsClose is not "1", narrow by area or by
 * the login branch, apply pipe-separated trade-type include and exclude lists, then left-join the
 * apply branch to fill BranchDTO. QueryBranchById matches a single id fragment. QueryBranches adds
 * keyword and class filters plus optional paging with a total count.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.DCM;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Web;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补货跟踪状态报表
    /// </summary>
    public partial class RptReplenishTraceStateAppService : BaseReportAppService<RptReplenishTraceStateDTO>
    {

        /// <summary>
        /// 分店铺报货详细店选择查询Branch
        /// </summary>
        /// <param name="id"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="tradeType"></param>
        /// <param name="filterTradeType"></param>
        /// <param name="clsNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // A blank id returns null rather than an empty list, so callers must check for null. A
            // null id throws here, because Trim is called before the check.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            // The id is matched as a substring of branch_no, so "12" matches both "0012" and
            // "1203".
            var sqlQuery = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // In this method the area filter is an exact match on branch_clsno, unlike
                // QueryBranches, which matches on a prefix.
                sqlQuery = sqlQuery.Where(b => b.branch_clsno == areaNo.Trim());

                var branchesQuery = from e in Repository.t_bd_branch_info
                                    where e.trade_type == "1"
                                    select e.branch_no;
                // The branch numbers with trade_type "1" are loaded into memory here, so the
                // Contains calls below become an IN list in SQL; the list's size therefore grows
                // the generated statement.
                var chainStoreBranches = branchesQuery.ToList();
                // Any chainStoreType other than "1" or "0" leaves the query without this filter.
                switch (chainStoreType)
                {
                    // Keeps only branches whose header is "0000", whose trade_type is not "1", and
                    // whose first four characters are not in the list loaded above. For example,
                    // with "0012" in the list, branch "00120005" is dropped.
                    case "1":
                        //排除连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    // Keeps a branch if its header is "0000" or its first four characters appear
                    // in the trade_type "1" list, so "00120005" is kept when "0012" is listed.
                    case "0":
                        //仅连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else if (branchNo.Trim() != "0000")
            {
                // When loginTradeType is "1", a branch passes if its first four characters equal
                // branchNo, if its header equals branchNo, or if its trade_type is "0" or "2".
                // Otherwise only the four-character prefix match counts; for example, branchNo
                // "0012" keeps "00120003".
                if (loginTradeType == "1")
                {
                    sqlQuery = sqlQuery.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim() || b.branch_header == branchNo.Trim() || b.trade_type == "0" || b.trade_type == "2");
                }
                else
                {
                    sqlQuery = sqlQuery.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                }
            }
            else if (currentOperId != "1001")
            {
                // Taken only when branchNo is "0000" and no area is given. Operator "1001" skips
                // this block and sees every open branch that matches id.
                var branchesQuery = from e in Repository.t_bd_branch_info
                                    where e.trade_type == "1"
                                    select e.branch_no;
                var chainStoreBranches = branchesQuery.ToList();
                switch (chainStoreType)
                {
                    case "1":
                        //排除连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        //仅连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            if (!string.IsNullOrEmpty(tradeType))
            {
                // The list is split on '|', so "1|2" gives ["1","2"] and becomes an IN condition
                // on trade_type.
                var arr = tradeType.Split('|').ToList();
                sqlQuery = sqlQuery.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                // The exclude list is applied after the include list. A type that appears in both
                // therefore ends up excluded.
                var arr = filterTradeType.Split('|').ToList();
                sqlQuery = sqlQuery.Where(s => !arr.Contains(s.trade_type));
            }
            //连锁分店应调区域代配送中心发货，仓库补货单应收货门店排除0000总部，显示连锁分店
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                // Runs only when the include list contains the character "5". The self-join on
                // branch_no drops rows whose trade_type is "8" or "6" and sorts the result by
                // branch_no.
                var lj = from b in sqlQuery
                         join b1 in Repository.t_bd_branch_info
                         on b.branch_no equals b1.branch_no
                         select new
                         {
                             b = b,
                             b1 = b1
                         };
                sqlQuery = lj.Where(p => p.b1.trade_type != "8" && p.b1.trade_type != "6").OrderBy(p => p.b.branch_no).Select(p => p.b);
            }


            // GroupJoin followed by SelectMany with DefaultIfEmpty forms a left outer join. Each
            // branch yields one row per matching apply branch, or a single row with null
            // apply_branch_no and apply_branch_name when nothing matches.
            var temp = sqlQuery.GroupJoin((from s in Repository.t_bd_branch_info
                                                       where s.apply_branch_no != "" && s.apply_branch_no != null
                                                       select s), p => p.apply_branch_no, b => b.branch_no, (p, left1) => new
                                                       {
                                                           p = p,
                                                           left1 = left1
                                                       }).SelectMany(t => t.left1.DefaultIfEmpty(), (t, l1) => new BranchDTO{
                                                           id = t.p.branch_no,
                                                           name = t.p.branch_name,
                                                           man = t.p.branch_man,
                                                           tel = t.p.branch_tel,
                                                           apply_branch_no = l1.branch_no,
                                                           apply_branch_name = l1.branch_name
                                                       });

            return temp.ToList();
        }

        /// <summary>
        /// 分店铺报货详细店选择查询Branch
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="clsNo"></param>
        /// <param name="contrainTradeTypes"></param>
        /// <param name="filterTradeTypes"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId,string chainStoreType = "0")
        {
            // total keeps this value of 1 unless both paging arguments are supplied.
            total = 1;
            var sqlQuery = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            // Empty or whitespace-only query text adds no filter. Otherwise the trimmed text must
            // appear in branch_no or branch_name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim())) sqlQuery = sqlQuery.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            // The class number is matched as a prefix, so clsNo "01" keeps branch_clsno "0103".
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim())) sqlQuery = sqlQuery.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // This compares the leading areaNo.Length characters of branch_clsno; areaNo "02"
                // keeps "0201" and drops "0302".
                sqlQuery = sqlQuery.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                var branchesQuery = from e in Repository.t_bd_branch_info
                                    where e.trade_type == "1"
                                    select e.branch_no;
                // Loaded into memory so the Contains checks below become an IN list, as in
                // QueryBranchById.
                var chainStoreBranches = branchesQuery.ToList();
                switch (chainStoreType)
                {
                    case "1":
                        //排除连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        //仅连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                if (loginTradeType == "1")
                {
                    // Same scoping as in QueryBranchById: the branch matches on its four-character
                    // prefix or its header, or it has trade_type "0" or "2". Without
                    // loginTradeType "1", only the prefix match applies.
                    sqlQuery = sqlQuery.Where(b => b.branch_no.Substring(0, 4) == loginBranchNo.Trim() || b.branch_header == loginBranchNo.Trim() || b.trade_type == "0" || b.trade_type == "2");
                }
                else
                {
                    sqlQuery = sqlQuery.Where(b => b.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else if (currentOperId != "1001")
            {
                // Used only when the login branch is "0000" and no area is given. Operator "1001"
                // bypasses the chain-branch filter entirely.
                var branchesQuery = from e in Repository.t_bd_branch_info
                                    where e.trade_type == "1"
                                    select e.branch_no;
                var chainStoreBranches = branchesQuery.ToList();
                switch (chainStoreType)
                {
                    case "1":
                        //排除连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        //仅连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                // contrainTradeTypes is a '|'-separated whitelist of trade_type values.
                sqlQuery = sqlQuery.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {


                // The exclusion works through a join rather than a direct Where. A row survives
                // only if its trimmed branch_no matches a branch whose trade_type is not in arr.
                var arr = filterTradeTypes.Split('|').ToList();
                //连锁分店应调区域代配送中心发货，仓库补货单应收货门店排除0000总部，显示连锁分店
                sqlQuery = from q1 in sqlQuery
                           join r in (from t in Repository.t_bd_branch_info
                                      where ((!contrainTradeTypes.Contains("5") && (t.branch_no.Trim().Length == 4)) || true) && !arr.Contains(t.trade_type)
                                      select t)
                           on q1.branch_no.Trim() equals r.branch_no.Trim()
                           select q1;
            }


            // Same left join as in QueryBranchById. The alias t is the branch row and l1 is the
            // optional apply branch, whose fields are null when there is no match.
            var temp = sqlQuery.GroupJoin((from s in Repository.t_bd_branch_info
                                                       where s.apply_branch_no != "" && s.apply_branch_no != null
                                                       select s), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new
                                                       {
                                                           t = t,
                                                           left1 = left1
                                                       }).SelectMany(x => x.left1.DefaultIfEmpty(), (x, l1) => new BranchDTO{
                                                           id = x.t.branch_no,
                                                           name = x.t.branch_name,
                                                           man = x.t.branch_man,
                                                           tel = x.t.branch_tel,
                                                           apply_branch_no = l1.branch_no,
                                                           apply_branch_name = l1.branch_name
                                                       });


            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Counted after every filter but before paging, so total reflects all matching
                // rows.
                total = temp.Count();
                // pageIndex is 1-based. With pageIndex 3 and pageSize 20, this skips 40 rows and
                // takes 20. Ordering by id is applied only here, so unpaged results have no
                // guaranteed order.
                temp = temp.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return temp.ToList();
        }
    }
}
