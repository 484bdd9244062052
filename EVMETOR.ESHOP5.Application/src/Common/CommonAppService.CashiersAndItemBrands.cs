/*
 * Looks up cashiers and item brands and maps the entity rows to DTOs. The cashier and hierarchical
 * brand queries build a list of filter expressions and pass it to Repository.Query with a sort key
 * and optional paging, then project the rows returned. The by-id brand lookup queries the brand
 * table directly. When the price data authorization setting is on, the top-level brand list can be
 * narrowed further by the current operator's data rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Remoting.Contexts;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// Returns cashier-flagged operators of one branch, sorted by oper_id and paged, with total
        /// set by Repository.Query. A blank or whitespace-only query adds no text filter; otherwise
        /// the trimmed text must appear in the id or the name.
        /// </summary>
        public List<CashierDTO> QueryCashiers(string query, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<Entity.t_sys_operator, bool>>> where = new List<Expression<Func<Entity.t_sys_operator, bool>>>();
            where.Add(e => e.cashier_flag == "1");
            where.Add(e => e.branch_no == branchNo);

            if (!string.IsNullOrEmpty(query.Trim()))
                where.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));

            var query2 = Repository.Query<Entity.t_sys_operator, string>(where, e => e.oper_id, true, pageIndex, pageSize, out total);

            var queryres = query2.Select(e => new CashierDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim()
            });

            return queryres.ToList();
        }

        public List<CashierDTO> QueryCashiers(string query, string branchNo, string status, int? pageIndex, int? pageSize, out int total)
        {
            string branch_no = branchNo;
            string strQuery = query;
            string oper_status = status;
            List<Expression<Func<Entity.t_sys_operator, bool>>> where = new List<Expression<Func<Entity.t_sys_operator, bool>>>();
            where.Add(e => e.cashier_flag == "1");
            where.Add(e => e.branch_no == branch_no);
            // The status filter is a substring match, and a null or empty status leaves operators
            // of every status.
            if (!string.IsNullOrEmpty(oper_status))
                where.Add(e => e.oper_status.Contains(oper_status));
            if (!string.IsNullOrEmpty(strQuery.Trim()))
                where.Add(e => e.oper_id.Contains(strQuery.Trim()) || e.oper_name.Contains(strQuery.Trim()));

            var query2 = Repository.Query<Entity.t_sys_operator, string>(where, e => e.oper_id, true, pageIndex, pageSize, out total);

            var queryres = query2.Select(e => new CashierDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim()
            });

            return queryres.ToList();
        }

        public List<ItemBrandDTO> QueryItemBrandsById(string brandno)
        {
            // Blank input returns null rather than an empty list; otherwise every brand whose code
            // contains the trimmed text matches, ordered by code.
            if (string.IsNullOrEmpty(brandno.Trim()))
                return null;
            var queryres = Repository.t_bd_item_brand.Where(q => q.item_brand.Contains(brandno.Trim())).OrderBy(q => q.item_brand);

            return queryres.Select(q => new ItemBrandDTO
            {
                id = q.item_brand,
                name = q.item_brandname,
                pid = q.brand_parent
            }).ToList();
        }


        public List<ItemBrandDTO> QueryItemBrands(string pid, string curOperId)
        {
            List<Expression<Func<Entity.t_bd_item_brand, bool>>> where = new List<Expression<Func<Entity.t_bd_item_brand, bool>>>();
            // With no pid, only root brands are listed: those whose parent is null, blank or the
            // literal text NULL.
            if (string.IsNullOrEmpty(pid))
            {
                where.Add(e => (e.brand_parent == null || e.brand_parent.Trim() == "" || e.brand_parent.Trim() == "NULL"));
                if (_sysSet.UsePriceDataAuthorization())
                {
                    //获取数据权限
                    var rights = _operGrant.GetDataRights(curOperId);
                    // An operator with no data rights gets no brands at all. With rights but none
                    // of type BRAND, root brands are not narrowed. Example: a BRAND prefix list of
                    // A1 keeps A105 and drops B20.
                    if (rights.Count > 0)
                    {
                        var beginName = rights.FirstOrDefault(e => e.dataRightType == DataRightType.BRAND);
                        if (beginName != null)
                        {
                            where.Add(e => beginName.typeList.Any(s => e.item_brand.StartsWith(s)));
                        }
                    }
                    else
                    {
                        where.Add(e => false);
                    }
                }

            }
            else
            {
                where.Add(e => e.brand_parent == pid);
            }
            // ToList loads the rows before Convert runs, so the mapping happens in memory.
            var queryres = Repository.Query<Entity.t_bd_item_brand, string>(where, e => e.item_brand, true)
                .ToList().Select(b=> Convert(b));

            return queryres.ToList();
        }
    }
}
