/*
 * Lists unapproved inventory check sheets. It filters t_im_check_init by branch prefix and
 * sheet-number text, joins each sheet to branch rows of trade type 5 or 6, then sorts and
 * optionally pages the results. Everything stays a deferred query until Count and ToList run it
 * against the repository.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        public List<CheckNoDTO> QueryCheckNosByOrder(List<string> branchNos, string query, string sort, bool isASC, int? pageIndex, int? pageSize, out int total)
        {
            //盘点账面库存确认清单实体
            IQueryable<t_im_check_init> t_im_check_init = Repository.t_im_check_init.Where(e => e.approve_flag == "0");
            //查询条件：分公司编码
            if (branchNos != null && branchNos.Count() > 0)
            {
                // Only the first four characters of a sheet's branch_no are compared, so passing
                // "0101" selects sheets of branch "010105" and of any other branch code starting
                // with those four characters.
                t_im_check_init = t_im_check_init.Where(s => branchNos.Contains(s.branch_no.Substring(0, 4)));
            }

            //查询条件：盘点单号
            if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(query.Trim()))
            {
                // Whitespace-only input is skipped by the check above; otherwise the trimmed text
                // may match anywhere inside sheet_no.
                t_im_check_init = t_im_check_init.Where(s => s.sheet_no.Contains(query.Trim()));
            }
            
            // Works as an inner join: a sheet whose branch_no has no branch row of trade type 5 or
            // 6 is dropped from the results.
            var data = from c in t_im_check_init
                       from b in Repository.t_bd_branch_info.Where(s => ((s.trade_type == "5" || s.trade_type == "6") && c.branch_no == s.branch_no))
                       select new CheckNoDTO()
                       {
                           branch_no = c.branch_no,
                           branch_name = b.branch_name,
                           sheet_no = c.sheet_no,
                           oper_range = c.oper_range,
                           check_cls = c.check_cls
                       };

            //排序
            if (isASC)
            {
                switch (sort)
                {
                    //按单号查询
                    case "sheet_no":
                        data = data.OrderBy(t => t.sheet_no);
                        break;
                    //按网店查询
                    case "branch_name":
                        // Choosing branch_name sorts by branch_no, not by the branch name itself.
                        data = data.OrderBy(t => t.branch_no);
                        break;
                    //按经营范围查询
                    case "operRange":
                        data = data.OrderBy(t => t.oper_range);
                        break;
                    //按单号升序
                    default:
                        data = data.OrderBy(t => t.sheet_no);
                        break;
                }
            }
            else
            {
                switch (sort)
                {
                    //按单号查询
                    case "sheet_no":
                        data = data.OrderByDescending(t => t.sheet_no);
                        break;
                    //按网店查询
                    case "branch_name":
                        data = data.OrderByDescending(t => t.branch_no);
                        break;
                    //按经营范围查询
                    case "operRange":
                        data = data.OrderByDescending(t => t.oper_range);
                        break;
                    //按单号降序
                    default:
                        data = data.OrderByDescending(t => t.sheet_no);
                        break;
                }
            }
            //分页处理
            total = 0;
            // total stays 0 unless both paging values are given; then it counts all filtered rows
            // before Skip and Take. Pages start at 1, so pageIndex 3 with pageSize 20 skips 40
            // rows and takes 20.
            if (pageIndex != null && pageSize != null)
            {
                total = data.Count();
                data = data.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            // Without paging, every matching row is returned in the chosen order.
            return data.ToList();
        }
    }
}
