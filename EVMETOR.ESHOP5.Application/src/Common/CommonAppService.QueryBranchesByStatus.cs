/*
 * Builds a filtered, optionally paged list of branch records from t_bd_branch_info as BranchDTO
 * objects. Filters are added to one IQueryable in order: closed state, search text, class code,
 * then either area or login-branch scope, and finally trade types. Each branch is then left-joined
 * to the branch named by its apply_branch_no. The total is counted before paging, and the query
 * runs only at ToList.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;



namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {

        /// <summary>
        ///  求销售单位
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes,string filterTradeTypes, string status, string query, int? pageIndex, int? pageSize, out int total, string loginTradeType = "", string isRptQuery = "0", string queryType = "")
        {
            // This is replaced by the real count before returning.
            total = 1;

            var result = Repository.t_bd_branch_info.AsQueryable();
            // Closed branches are hidden only when no status is given; any non-empty status keeps
            // them.
            if(status == null || string.IsNullOrEmpty(status))
            result = result.Where(b => b.IsClose != "1");
            // query is trimmed before the emptiness test, so it must not be null; a branch matches
            // when either its number or its name contains the text.
            if (!string.IsNullOrEmpty(query.Trim())&& !string.IsNullOrWhiteSpace(query.Trim()))
                result = result.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
                result = result.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            // Area scope replaces login scope; for example, areaNo "01" keeps class codes starting
            // "01", such as "0103".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                result = result.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            else
            {
                // A login branch of "0000" skips the scope filter and sees all branches.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // For trade type "1", keep branches whose first four number characters
                        // equal the login branch, or whose header is the login branch.
                        result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        if (isRptQuery == "0")
                            result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        else
                        {
                            //获取用户可查看的门店号
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            // A branch is kept when the first four characters of its header or of
                            // its number appear among the login branch's header values.
                            result = result.Where(e => branch_header.Contains(e.branch_header.Substring(0,4)) || branch_header.Contains(e.branch_no.Substring(0, 4))); 
                        }

                    }
                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The list is pipe-separated: "1|2" keeps trade types 1 and 2.
                var arr = contrainTradeTypes.Split('|').ToList();
                result = result.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Each branch is inner-joined to the four-character branch matching its number
                // prefix, and that branch's trade type must not be in the list. Branches without
                // such a branch are dropped.
                result = result.Join(Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)),q1=>q1.branch_no.Trim().Substring(0,4),
                r=>r.branch_no.Trim(),(q1,r)=>q1);
            }
            if (!string.IsNullOrEmpty(queryType))
            {
                result = result.Where(s => s.trade_type == queryType.Trim());
            }
            // This is a left join, so branches with no matching apply branch still appear.
            var msg = result.GroupJoin(Repository.t_bd_branch_info.Where(s=>s.apply_branch_no != ""&& s.apply_branch_no!=null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t, left1 }).SelectMany(x => x.left1.DefaultIfEmpty(), (lt, l1) => new BranchDTO
            {
                id = lt.t.branch_no,
                name = lt.t.branch_name,
                man = lt.t.branch_man,
                tel = lt.t.branch_tel,
                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name
            });

            total = msg.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: page 2 of size 10 skips 10 and takes 10, ordered by id.
                msg = msg.OrderBy(i=>i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return msg.ToList();
        }
    }
}
