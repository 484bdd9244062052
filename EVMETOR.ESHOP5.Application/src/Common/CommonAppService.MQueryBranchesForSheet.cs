/*
 * Lists branch records that pass a set of optional filters, each paired with the branch named by
 * its apply_branch_no. Filter strings are read from queryParams, and each non-empty one adds a
 * predicate to a list passed to Repository.Query. That result is then left-joined against the
 * branch table and projected into BranchDTO rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 用于开通业务的网点查询
        /// </summary>
        public List<BranchDTO> MQueryBranchesForSheet(bool isArea,string areaNo, Dictionary<string, object> queryParams)
        {
            // Each value is read through dynamic ToObject<string>, so it must be an object that
            // has that method. A missing key gives an empty string, and the matching filter is
            // then skipped.
            string branchHeader = queryParams.ContainsKey("branchHeader") ? ((dynamic)queryParams["branchHeader"]).ToObject<string>() : "";
            string idName = queryParams.ContainsKey("query") ? ((dynamic)queryParams["query"]).ToObject<string>() : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? ((dynamic)queryParams["tradeType"]).ToObject<string>() : "";
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? ((dynamic)queryParams["filterTradeType"]).ToObject<string>() : "";

            // Closed branches (IsClose "1") are always excluded, whatever the other parameters
            // are.
            var list = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_info,bool>>>();
            list.Add(s => s.IsClose != "1");
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim())) {
                list.Add(e => e.branch_clsno == areaNo.Trim());
                // Drops branches whose first four branch_no characters equal the branch_no of a
                // trade_type "1" branch. It also drops those matching any branch whose
                // branch_header is such a branch.
                list.Add(e => !Repository.t_bd_branch_info.Where(tb=>tb.trade_type=="1").Select(tb=>tb.branch_no).Contains(e.branch_no.Substring(0,4)) && !Repository.t_bd_branch_info.Where(tb2=>Repository.t_bd_branch_info.Where(tb3=>tb3.trade_type=="1").Select(tb3=>tb3.branch_no).Contains(tb2.branch_header)).Select(tb2=>tb2.branch_no).Contains(e.branch_no.Substring(0,4)));
            }
            if (!string.IsNullOrEmpty(tradeType))
            {
                // Values are separated by '|'. For example "1|3" keeps trade types "1" and "3".
                var arr = tradeType.Split('|').ToList();
                list.Add(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                list.Add(s => !arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(idName))
            {
                // The query text can match either the branch number or the branch name.
                list.Add(s => s.branch_no.Contains(idName) || s.branch_name.Contains(idName));
            }
            if (!string.IsNullOrEmpty(branchHeader))
            {
                list.Add(s => s.branch_no.Contains(branchHeader));
            }
            var left = Repository.Query(list, e => e.branch_clsno, true);
            // The join matches only against branches that themselves have a non-empty
            // apply_branch_no.
            var right = Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null);
            // DefaultIfEmpty makes this a left join, so branches with no matching partner are kept
            // instead of dropped.
            var c = left.GroupJoin(right, p => p.apply_branch_no, b => b.branch_no, (p, left1) => new { p, left1 })
                                      .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
                                      {
                                          id = h.p.branch_no,
                                          name = h.p.branch_name,
                                          man = h.p.branch_man,
                                          tel = h.p.branch_tel,
                                          apply_branch_no = l1.branch_no,
                                          apply_branch_name = l1.branch_name
                                      });
            return c.ToList();
        }
    }
}
