/*
 * Lists unapproved check sheets (approve_flag "0") that belong to branches of trade type "5" or
 * "6", optionally narrowed by branch prefix and sheet-number text and optionally paged by sheet
 * number. Each filter is added onto the query before ToList runs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 基础应用服务，外部接口调用该应用服务
    /// </summary>
    public partial class CommonAppService
        : BaseAppService
    {
        public List<CheckNoDTO> MQueryCheckNos(List<string> branchNos, string query, int? pageIndex, int? pageSize, out int total)
        {
            var branchView = from e in Repository.t_im_check_init
                             where e.approve_flag == "0"
                             select e;

            if (branchNos != null && branchNos.Count() > 0)
            {
                // Only the first four characters of branch_no are compared, so "0101" matches any
                // branch number starting with "0101".
                branchView = branchView.Where(s => branchNos.Contains(s.branch_no.Substring(0,4)));
            }

            // A query of only spaces skips this filter, and the trimmed text is matched.
            if (query != null && query != "" && !(string.IsNullOrEmpty(query.Trim())))
            {
                branchView = branchView.Where(s => s.sheet_no.Contains(query.Trim()));
            }

            var result = from c in branchView
                         from b in Repository.t_bd_branch_info
                         where (b.trade_type == "5" || b.trade_type == "6") && c.branch_no == b.branch_no
                         select new CheckNoDTO()
                         {
                             branch_no = c.branch_no,
                             branch_name = b.branch_name,
                             oper_range =c.oper_range,
                             sheet_no = c.sheet_no,
                             check_cls = c.check_cls,
                         };

            // Without both paging values, total stays 0 and every matching row is returned.
            total = 0;

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // The count is taken before Skip/Take, so it covers all matches. With pageIndex 2
                // and pageSize 10, rows 11–20 are returned.
                total = result.Count();
                result = result.OrderBy(t => t.sheet_no).Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }

            return result.ToList();
        }
    }
}
