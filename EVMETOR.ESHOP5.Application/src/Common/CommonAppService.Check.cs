/*
 * Lists check-initialisation sheets whose approve_flag is "0", joined to branch records to add the
 * branch name. Both methods build the same deferred query: an optional sheet-number substring
 * filter, then an inner join to branches of trade type "5" or "6", projected into CheckNoDTO.
 * QueryCheckNosNewByOrder then applies a caller-chosen sort column and direction before optional
 * paging. QueryCheckNosNew sorts by sheet number only when paging. The database is queried only at
 * Count and ToList.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using Evmetor.Payments;
using Newtonsoft.Json;
using System.Net.Http;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// CommonAppService
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        public List<CheckNoDTO> QueryCheckNosNewByOrder(List<string> branchNos, string query,string sort,bool isASC , int? pageIndex, int? pageSize, out int total)
        {
            var q = Repository.t_im_check_init.Where(e => e.approve_flag== "0");
           
            // A null, empty or whitespace-only query skips the filter, so every unapproved sheet
            // is kept; otherwise the trimmed text must occur anywhere in sheet_no.
            if (!string.IsNullOrWhiteSpace(query))
                q = q.Where(s => s.sheet_no.Contains(query.Trim()));

            // The SelectMany works as an inner join: a check row with no matching branch of trade
            // type "5" or "6" is dropped, and one matching several branch rows appears once per
            // match.
            var q1 = q.SelectMany(c => Repository.t_bd_branch_info.Where(s => (s.trade_type == "5" || s.trade_type == "6") && c.branch_no == s.branch_no), (c, b) =>

                 new CheckNoDTO
                 {
                     branch_no = c.branch_no,
                     branch_name = b.branch_name,
                     sheet_no = c.sheet_no,
                     oper_range = c.oper_range,
                     check_cls=c.check_cls
                 }
                 );

            if (isASC)
            {
                // Any sort value not listed, including null, falls back to sheet_no, so the result
                // always has an explicit order.
                switch (sort)
                {
                    case "sheet_no":
                        q1 = q1.OrderBy(t => t.sheet_no);
                        break;
                    case "branch_name":
                        q1 = q1.OrderBy(t => t.branch_no);
                        break;
                    case "oper_range":
                        q1 = q1.OrderBy(t => t.oper_range);
                        break;
                    default:
                        q1 = q1.OrderBy(t => t.sheet_no);
                        break;
                }
            }
            else
            {
                switch (sort)
                {
                    case "sheet_no":
                        q1 = q1.OrderByDescending(t => t.sheet_no);
                        break;
                    case "branch_name":
                        q1 = q1.OrderByDescending(t => t.branch_no);
                        break;
                    case "oper_range":
                        q1 = q1.OrderByDescending(t => t.oper_range);
                        break;
                    default:
                        q1 = q1.OrderByDescending(t => t.sheet_no);
                        break;
                }
            }

            total = 0;
            // Paging happens only when both arguments are given, and pageIndex is 1-based:
            // pageIndex 3 with pageSize 20 skips 40 rows and returns rows 41 to 60. Without
            // paging, total stays 0 and all rows are returned.
            if (pageIndex != null && pageSize != null)
            {
                // total is counted before Skip and Take, so it is the full match count, not the
                // page size.
                total = q1.Count();
                q1 = q1.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return q1.ToList();
        }

        public List<CheckNoDTO> QueryCheckNosNew(List<string> branchNos, string query, int? pageIndex, int? pageSize, out int total)
        {
            var q = Repository.t_im_check_init.Where(e => e.approve_flag== "0");
            if (!string.IsNullOrWhiteSpace(query))
                q = q.Where(s => s.sheet_no.Contains(query.Trim()));

            var q1 = q.SelectMany(c => Repository.t_bd_branch_info.Where(s => (s.trade_type == "5" || s.trade_type == "6") && c.branch_no == s.branch_no), (c, b) =>

                 new CheckNoDTO
                 {
                     branch_no = c.branch_no,
                     branch_name = b.branch_name,
                     sheet_no = c.sheet_no,
                     oper_range = c.oper_range,
                     check_cls = c.check_cls
                 }
                 );

            total = 0;
            if (pageIndex != null && pageSize != null)
            {
                total = q1.Count();
                // The sort is applied only here, so an unpaged call returns rows in no explicit
                // order.
                q1 = q1.OrderBy(t => t.sheet_no).Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return q1.ToList();
        }
    }
}
