/*
 * Returns a page of sales staff as DTOs. Staff are filtered by status and an optional text search,
 * and for operators other than "1001" also by branch visibility. Parent and child branch lists are
 * built from branch info, and one branch rule is chosen by login mode and the caller's branch
 * trade type. All predicates go to the repository with a sale_id ordering and paging, and the
 * repository also sets total.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 通用服务
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 获取销售员
        /// </summary>
        public List<SaleManDTO> QuerySaleMans(
            string CurrentBranchNo,
            string CurrentBranchTradeType,
            bool IsAreaLogin,
            string CurrentAreaNo,
            string CurrentOperId,
            string query, int? pageIndex, int? pageSize, out int total)
        {
            // Each expression added to this list is passed together to Repository.Query, and later
            // steps only add predicates.
            List<Expression<Func<t_rm_saleman, bool>>> lstWhere = new List<Expression<Func<t_rm_saleman, bool>>>();
            lstWhere.Add(e => e.sale_status != "1");
            // A blank or whitespace-only query adds no search filter; otherwise the id or the name
            // must contain the trimmed text.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                lstWhere.Add(e => e.sale_id.Contains(query.Trim()) || e.sale_name.Contains(query.Trim()));
            }
            if (CurrentOperId != "1001")
            {
                EvmetorRepository db = new EvmetorRepository();
                List<string> lstParent = new List<string>();
                // Parent list: every branch whose first four characters equal the number of a
                // trade type "1" branch, so "0001" matches "000105".
                var r1 = from a in db.t_bd_branch_info
                         join b in db.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                         where a.trade_type == "1"
                         select b.branch_no;
                if (CurrentBranchTradeType == "1")
                {
                    // For a trade type "1" caller, only numbers starting with its own branch
                    // number are kept.
                    r1 = r1.Where(a => a.StartsWith(CurrentBranchNo));
                }
                if (r1.Any())
                {
                    lstParent = r1.ToList();
                }
                List<string> lstChild = new List<string>();
                // Child list: branches sharing a four-character prefix with any non-type "5"
                // branch whose header is in the parent list, so an empty parent list yields no
                // children.
                var r2 = db.t_bd_branch_info.Where(a => a.trade_type != "5" && lstParent.Contains(a.branch_header)).Select(a => a.branch_no);
                r2 = r2.Join(db.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);
                if (r2.Any())
                {
                    lstChild = r2.ToList();
                }
                if (IsAreaLogin)
                {
                    OperGrantService operGrantService = new OperGrantService();
                    var grantBra = operGrantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = grantBra.GrantBranchNoList();

                    // Area login limits rows to granted four-character branch prefixes, then
                    // excludes parent and child branches unless the number is "ALL".
                    lstWhere.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    lstWhere.Add(e =>
                   (!lstChild.Contains(e.branch_no) &&
                   !lstParent.Contains(e.branch_no))
                   || e.branch_no == "ALL");
                }
                else if (CurrentBranchTradeType == "1")
                {
                    // Trade type "1" sees only its parent and child branches plus "ALL".
                    lstWhere.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no) || e.branch_no == "ALL");
                }
                else if (CurrentBranchTradeType == "0")
                {
                    lstWhere.Add(e =>
                    !lstChild.Contains(e.branch_no) &&
                    !lstParent.Contains(e.branch_no));
                }
                else
                {
                    // Other trade types match the caller's branch number against the first four
                    // characters of the salesman's branch, or "ALL".
                    lstWhere.Add(m => (m.branch_no.Substring(0, 4) == CurrentBranchNo) || (m.branch_no == "ALL"));
                }
            }
            var saleMan = Repository.Query(lstWhere, e => e.sale_id, true, pageIndex, pageSize, out total);
            var query2 = from e in saleMan
                         select new SaleManDTO
                         {
                             // Name and branch number are trimmed, but the id is copied as stored.
                             id = e.sale_id,
                             name = e.sale_name.Trim(),
                             branch_no = e.branch_no.Trim()
                         }; return query2.ToList();
        }
    }
}
