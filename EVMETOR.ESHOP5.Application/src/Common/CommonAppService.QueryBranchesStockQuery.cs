/*
 * Builds the list of open branches for a stock query by narrowing one IQueryable of
 * t_bd_branch_info step by step. The steps are a text search, a class prefix, operator-based
 * visibility rules, included and excluded trade types, a left join to each branch's apply branch,
 * and optional paging. Every step composes into one deferred query, so the database runs it only
 * at Count and ToList. Visibility rules are skipped for operator 1001 and for operators that
 * _grantSrv reports as super-granted.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// pageIndex is 1-based, and paging happens only when both pageIndex and pageSize are
        /// given; otherwise every match is returned. query and clsNo must not be null, because Trim
        /// is called on them.
        /// </summary>
        public List<BranchDTO> QueryBranchesStockQuery(string loginBranchNo, string loginTradeType, string branch_header, string operId, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total)
        {
            // total is counted only when paging; otherwise it is returned as 1.
            total = 1;
            IQueryable<t_bd_branch_info> source = (from e in this.Repository.t_bd_branch_info
                                                   where e.IsClose != "1"
                                                   select e);
            // Matches the trimmed text anywhere in the branch number or the branch name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                source = (from e in source
                          where e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim())
                          select e);
            }
            // Prefix match on the class number, e.g. clsNo "01" keeps "0101" and "0102".
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                source = (from e in source
                          where e.branch_clsno.StartsWith(clsNo.Trim())
                          select e);
            }
            // Only the exact config string "1" turns this on; a missing value falls back to null
            // and leaves it off.
            bool lookOtherStock = ConfigManager.GetDBConfig<string>("Look_Other_Stock", null) == "1";
            bool isSuperGrant = _grantSrv.SuperGrant_flag(operId);
            // Only the first matching branch of this chain applies, so the area rule takes
            // precedence over the login branch rules.
            if (operId != "1001" && !isSuperGrant)
            {
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    if (lookOtherStock)
                    {
                        source = (from e in source
                                  where e.branch_header == "0000" && e.trade_type != "1"
                                  select e);
                    }
                    else
                    {
                        // Compares the first areaNo-length characters of branch_clsno with areaNo,
                        // e.g. areaNo "03" keeps class numbers starting with "03".
                        source = (from e in source
                                  where (e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim() && e.trade_type != "1")
                                  select e);
                    }
                }
                else if (loginBranchNo == "0000")
                {
                    source = (from e in source
                              where e.branch_header == "0000" && e.trade_type != "1"
                              select e);
                }
                else if (loginTradeType == "1")
                {
                    // A login branch of trade type "1" sees branches whose number begins with its
                    // own number or whose header is its number.
                    source = (from e in source
                              where e.branch_no.Substring(0, 4) == loginBranchNo || e.branch_header == loginBranchNo
                              select e);
                }
                else if (lookOtherStock)
                {
                    if (branch_header != "0000")
                    {
                        // Keeps branches under the same header, excluding those whose first four
                        // characters equal the header itself.
                        source = (from e in source
                                  where e.branch_header == branch_header && e.branch_no.Substring(0, 4) != branch_header
                                  select e);
                    }
                    else
                    {
                        source = (from e in source
                                  where e.branch_header == "0000" && e.trade_type != "1"
                                  select e);
                    }
                }
                else
                {
                    // Fallback: keeps only branches whose first four characters match the trimmed
                    // login branch number.
                    source = (from e in source
                              where e.branch_no.Substring(0,4) == loginBranchNo.Trim()
                              select e);
                }
            }
            // Pipe-separated list of trade types to keep, e.g. "2|3" keeps only types 2 and 3.
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                source = source.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Each row is joined to the branch whose trimmed number equals the row's first
                // four characters. That branch must have a four-character number and a trade type
                // not in the list. Rows without such a branch drop out, so a branch is excluded
                // through its parent's trade type.
                var noOfShopsQuery = from t in Repository.t_bd_branch_info
                                     where t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)
                                     select t;
                source = from q1 in source
                         join r in noOfShopsQuery on q1.branch_no.Trim().Substring(0, 4) equals r.branch_no.Trim()
                         select q1;
            }
            // Left join: apply_branch_no and apply_branch_name are null when no matching apply
            // branch exists.
            var bs = (from t in source
                      join l1 in (from s in Repository.t_bd_branch_info
                                  where s.apply_branch_no != "" && s.apply_branch_no != null
                                  select s) on t.apply_branch_no equals l1.branch_no into h
                      from l1 in h.DefaultIfEmpty()
                      select new BranchDTO
                      {
                          id = t.branch_no,
                          name = t.branch_name,
                          man = t.branch_man,
                          tel = t.branch_tel,
                          apply_branch_no = l1.branch_no,
                          apply_branch_name = l1.branch_name,
                      });
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Counted before Skip and Take, so total is the full match count and not the page
                // size.
                total = bs.Count();
                // Ordered by id before skipping so that pages do not overlap; e.g. pageIndex 3
                // with pageSize 20 skips 40 rows and takes 20.
                bs = bs.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return bs.ToList();
        }
    }
}
