/*
 * Builds the list of open branches that a caller may pick from, as BranchDTO rows. Each row
 * carries its apply branch, when there is one. It starts from every branch not marked closed and
 * narrows the set by search text and class prefix. It then applies either an area and chain-store
 * rule or a rule based on the logged-in branch and operator, and finally filters by included,
 * excluded or exact trade types. The filters build one deferred query against Repository, which
 * runs at Count and ToList; only the list of trade-type "1" branch numbers is loaded early. total
 * is the count before paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 公共门店查询
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo,string loginTradeType, bool isArea, string areaNo
            , string clsNo , string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId,string chainStoreType="0",string isRptQuery="0",string queryType="")
        {
            // A chainStoreType of "2" is filtered exactly like "1". It also sets isLeague, which
            // forces the chain-store filter even for operators with super grant.
            bool isLeague = false;//是否加盟商
             if(chainStoreType=="2")
             {
                  isLeague=true;
                  chainStoreType = "1";
             }
            // This value is always replaced by the full unpaged count before the method returns.
            total = 1;
            var query1 = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");

            // query must not be null, because Trim is called before the emptiness checks; the same
            // holds for clsNo.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                query1 = query1.Where(e => e.branch_no.Contains(query.Trim())
                                         || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Class numbers work as prefixes, so "01" also matches "0102".
                query1 = query1.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {

                // Keeps branches whose class number starts with areaNo, by comparing a substring
                // of the same length. For example, areaNo "03" keeps class "0305".
                query1 = query1.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length)
                                              == areaNo.Trim());
                var query2 = Repository.t_bd_branch_info.Where(e => e.trade_type == "1");
                // These numbers are loaded into memory so Contains can compare them with the first
                // four characters of each branch_no. A branch counts as under a trade-type "1"
                // branch when its number begins with that branch's number.
                var chainStoreBranches = query2.Select(e => e.branch_no).ToList();

                switch (chainStoreType)
                {
                    case "1":
                        // Mode "1" keeps only branches headed by "0000" that are not trade type
                        // "1" and not under a trade-type "1" branch, and it then also drops trade
                        // type "8".
                        query1 = query1.Where(e =>e.branch_header == "0000"&&e.trade_type!="1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        var arr = new string[] { "1", "8" };
                        query1 = query1.Where(s => !arr.Contains(s.trade_type));
                        break;
                    case "0":
                        // Mode "0" keeps branches headed by "0000" or under a trade-type "1"
                        // branch, minus trade type "8". Any other mode adds no chain filter.
                        query1 = query1.Where(e =>e.branch_header == "0000" ||  chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        var tmparr = new string[] { "8"};
                        query1 = query1.Where(s => !tmparr.Contains(s.trade_type));
                        break;
                    default:
                        break;
                }
            }
            else
            {

                // A login other than "0000" only sees branches within its own number prefix,
                // header or parent company.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // 如果登录门店为自营店，仅能查看登录门店
                        query1 = query1.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                                                 || e.branch_header == loginBranchNo.Trim());
                    }
                    else if (isRptQuery == "0")
                    {
                        // For non-report queries, only branches whose number starts with the login
                        // branch number are kept.
                        query1 = query1.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());

                    }
                    else
                    {
                        // 找登录股份所在分公司
                        var branch_header = (from b in Repository.t_bd_branch_info
                                             where b.branch_no == loginBranchNo.Trim()
                                             select b.branch_header);
                        // 按分公司查询数据
                        query1 = query1.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) ||
                                          branch_header.Contains(e.branch_no.Substring(0, 4)));
                    }
                }
                else
                {
                    // At login "0000", operators without super grant, or any league query, get the
                    // same chain split as above but without dropping trade type "8". Super-grant,
                    // non-league operators keep the full set.
                    if (_operGrant.SuperGrant_flag(currentOperId) == false||isLeague)
                    {
                        var query2 = Repository.t_bd_branch_info.Where(e => e.trade_type == "1");
                        var chainStoreBranches = query2.Select(e => e.branch_no).ToList();

                        switch (chainStoreType)
                        {
                            case "1":
                                query1 = query1.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                query1 = query1.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            default:
                                break;
                        }
                    }

                   
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The value is split on '|': "1|5" keeps only trade types "1" and "5".
                var arr = contrainTradeTypes.Split('|').ToList();
                query1 = query1.Where(s => arr.Contains(s.trade_type));
                
            }
            if(!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();

                // Joining on trimmed branch numbers keeps the current rows whose matching branch
                // has a trade type outside the excluded list.
                var  query2 = query1.Join(Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type))
                    , q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);

                query1 = query2;
            }
            if (!string.IsNullOrEmpty(queryType))
            {
                // An exact trade-type match, applied after all the other filters.
                query1 = query1.Where(s => s.trade_type == queryType.Trim());
               
            }

            // A left join on apply_branch_no adds the applying branch's number and name; branches
            // with no match are still returned.
            var query3 = query1.GroupJoin(Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t, left1 })
                .SelectMany(g => g.left1.DefaultIfEmpty(), (l1,branch) =>
                    new BranchDTO
                    {
                        id=l1.t.branch_no,
                        name = l1.t.branch_name,
                        man = l1.t.branch_man,
                        tel = l1.t.branch_tel,
                        apply_branch_no=branch.branch_no,
                        apply_branch_name=branch.branch_name
                    });
            // This counts every filtered row, so callers can compute the number of pages.
            total = query3.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex starts at 1: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                // Ordering by id keeps pages stable, and without both values the whole set is
                // returned unordered.
                query3 = query3.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1))
                         .Take(pageSize.Value);
            }
            return query3.ToList();
        }
    }
}
