/*
 * Builds a filtered, optionally paged list of branches as BranchDTOs from the branch table. The
 * query is composed step by step on one IQueryable. Closed branches are dropped unless a status is
 * given. Then come the keyword and class-prefix filters, a visibility scope chosen from the area
 * flag, the login branch and the Look_Other_Stock setting, and the trade-type include and exclude
 * filters. A left join on apply_branch_no adds the applying branch's number and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// query and clsNo must be non-null, since Trim is called on them without a check; a null
        /// or empty contrainTradeTypes or filterTradeTypes skips that filter.
        /// </summary>
        public List<BranchDTO> QueryBranchesStockQuery(string loginBranchNo, bool isBranchLeague, bool isArea,
            string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes
            ,string status, string query, int? pageIndex, int? pageSize, out int total)
        {
            // When no paging is requested, total stays 1 rather than the number of rows returned.
            total = 1;
            var branchs = Repository.t_bd_branch_info.AsQueryable();
            if (status == null || string.IsNullOrEmpty(status))
            {
                //非关闭网点
                branchs = branchs.Where(b => b.IsClose != "1");
            }

            if (!String.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branchs = branchs.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            if (!String.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branchs = branchs.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // For example, areaNo "01" keeps branches whose class number begins with "01",
                // whose header is "0000" and whose trade_type is not "1".
                branchs = branchs.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim() &&
                    e.branch_header == "0000" && e.trade_type != "1");
            }
            else if(loginBranchNo.Trim()!="0000"){
                //获取查看其他网点库存的配制
                if (ConfigManager.GetDBConfig<string>("Look_Other_Stock", null) == "1")
                {
                    if (isBranchLeague)
                    {
                        // A league login sees branches whose number starts with its own number,
                        // plus the branches it heads.
                        branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        // Otherwise it sees branches headed by "0000" whose number does not start
                        // with "0000".
                        branchs = branchs.Where(e => e.branch_header == "0000" && e.branch_no.Substring(0, 4) != "0000");
                    }
                }
                else
                {
                    // Without the setting, login "0101" sees only branches numbered "0101…".
                    branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else
            {
                // The head login "0000" sees branches it heads, except trade_type "1".
                branchs = branchs.Where(e => e.branch_header == "0000" && e.trade_type !="1");
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The list is pipe-separated, so "1|3" keeps only trade types "1" and "3".
                var trade = contrainTradeTypes.Split('|').ToList();
                branchs = branchs.Where(s => trade.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var trade = filterTradeTypes.Split('|').ToList();
                //获取已经经营发售业务的网点
                var noSaleBranchs =
                    Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !trade.Contains(t.trade_type));
                // This is an inner join. A branch survives only if its first four trimmed
                // characters match a four-character branch whose trade_type is outside the filter
                // list.
                branchs =
                    branchs.Join(noSaleBranchs, q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(),
                        (q1, r) => q1);
            }


            // DefaultIfEmpty makes this a left join, so the apply fields come out null when no
            // applying branch matches.
            var all = from t in branchs.GroupJoin(Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t, left1 })
                      from l1 in t.left1.DefaultIfEmpty()
                      select new BranchDTO
                      {
                          id = t.t.branch_no,
                          name = t.t.branch_name,
                          man = t.t.branch_man,
                          tel = t.t.branch_tel,
                          apply_branch_no=l1.branch_no,
                          apply_branch_name=l1.branch_name
                      };

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = all.Count();
                // pageIndex is 1-based: index 2 with size 20 skips 20 rows and returns rows 21–40
                // by branch number, and total is counted before the skip.
                all = all.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }


            return all.ToList();
        }


    }
}
