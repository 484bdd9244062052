/*
 * Queries the branch table for open branches whose number contains the caller's branch ID,
 * optionally narrowed by trade types, and returns them as BranchDTOs. Each filter is added to one
 * deferred query, which is then left-joined to its linked branch and runs only when the list is
 * built at the end.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共查询AppService
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 根据机构ID查询下可用机构，不限制网点数量
        /// </summary>
        /// <param name="id">登入人机构号ID</param>
        /// <param name="tradeType">登入人机构类型（可能有2种类型）</param>
        /// <param name="filterTradeType">过滤特定类型机构</param>
        /// <param name="clsNo">机构类型</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="isArea">是否城市合伙</param>
        /// <param name="areaNo">关联网点</param>
        public List<BranchDTO> QueryBranchByIdNotlimited(string id, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                // Callers get null, not an empty list, for a blank or whitespace ID.
                return null;
            }

            // Containment match: ID "0101" also matches branches "0101003" and "20101".
            var check = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));

            if (!string.IsNullOrEmpty(tradeType))
            {
                // Trade types are pipe-separated, e.g. "3|5" keeps types 3 and 5.
                var arr = tradeType.Split('|').ToList();
                check = check.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                check = check.Where(s => !arr.Contains(s.trade_type));
            }

            //登录帐号的类型包含运营城市合伙人(5)时，排除上级机构为例外类型的机构
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                // Joins each branch to the branch numbered by its first four characters: "0101003"
                // pairs with "0101". Branches whose four-character parent has type 8, 5 or 6, or
                // does not exist, are dropped.
                check = check.Join(Repository.t_bd_branch_info, b => b.branch_no.Substring(0, 4), b1 => b1.branch_no, (b, b1) => new { b, b1 })
                    //不是例外的交易类型
                    .Where(h => h.b1.trade_type != "8" && h.b1.trade_type != "5" && h.b1.trade_type != "6")
                    .OrderBy(h => h.b.branch_no)
                    .Select(h => h.b);
            }

            //关联网点情况

            //第一种关联网点 2个以上的机构共用一个关联网点， 本身也是一个机构
            var operCity = check.GroupJoin(Repository.t_bd_branch_info.Where(p => p.apply_branch_no != "" && p.apply_branch_no != null), p => p.apply_branch_no, b => b.branch_no, (p, left1) => new { p, left1 });

            // DefaultIfEmpty makes this a left join. The target must itself have a non-empty
            // apply_branch_no, otherwise the branch still appears with null apply fields.
            var branchList = operCity.SelectMany(p => p.left1.DefaultIfEmpty(), (p, l1) => new BranchDTO
            {
                id = p.p.branch_no,
                name = p.p.branch_name,
                man = p.p.branch_man,
                tel = p.p.branch_tel,
                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name
            });

            // The database is queried only here.
            return branchList.ToList();
        }
    }
}
