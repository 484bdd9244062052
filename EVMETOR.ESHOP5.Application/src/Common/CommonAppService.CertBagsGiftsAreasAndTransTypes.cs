/*
 * Lookup queries for card bags, gift goods, branch areas and sheet types, each turning entity rows
 * into small DTOs for selection lists. The paged methods build a list of filter expressions and
 * pass it to Repository.Query with a sort key, a true flag, page index and page size, which
 * reports the row count through the out parameter total. The other methods compose queries
 * directly on the repository sets. Each method trims its main string argument (query, pid or id)
 * before testing it, so a null value there throws instead of counting as empty.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 分页查找卡包集合
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="total">总记录数</param>
        public List<CertBagDTO> QueryCertBags(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_vip_certbags_set, bool>>> filters = new List<System.Linq.Expressions.Expression<Func<t_vip_certbags_set, bool>>>();
            // An empty or whitespace-only query adds no text filter, leaving only the status
            // filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                filters.Add(e => e.certbags_id.Contains(query.Trim()) || e.certbags_name.Contains(query.Trim()));
            }
            // This filter is added on every call, so only rows whose status is "0" are ever
            // returned or counted.
            filters.Add(e => "0".Equals(e.status));
            var queryResult = Repository.Query(filters, e => e.certbags_id, true, pageIndex, pageSize, out total);

            var result = from e in queryResult
                         select new CertBagDTO
                         {
                             id = e.certbags_id,
                             name = e.certbags_name,
                             price = e.certbags_price
                         };
            return result.ToList();
        }

        /// <summary>
        /// 分页查找赠送商品集合
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="total">总记录数</param>
        public List<GiftGoodsDTO> QueryGiftGoods(string query, int? pageIndex, int? pageSize, out int total)
        {
            // Unlike the other paged methods, filters stays null when the query is empty, and null
            // is what Repository.Query then receives.
            List<System.Linq.Expressions.Expression<Func<t_rm_giftgoods, bool>>> filters = null;
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                var items = Repository.t_bd_item_info;
                string text = query.Trim();
                filters = new List<System.Linq.Expressions.Expression<Func<t_rm_giftgoods, bool>>>();
                // A gift matches if its own item_no contains the text, or if the item_info row
                // with the same item_no has the text in item_subno or item_name. For example,
                // "apple" matches a gift whose item is named "Green apple".
                filters.Add(e => e.item_no.Contains(text)
                                 || items.Any(i => i.item_no == e.item_no
                                                   && (i.item_subno.Contains(text) || i.item_name.Contains(text))));
            }
            var queryResult = Repository.Query(filters, e => e.item_no, true, pageIndex, pageSize, out total);

            // The inner join drops gifts that have no item_info row, so a page can hold fewer
            // entries than pageSize or total suggest.
            var result = from e in queryResult
                         join i in Repository.t_bd_item_info
                           on e.item_no equals i.item_no
                         select new GiftGoodsDTO
                         {
                             item_no = i.item_no,
                             item_subno = i.item_subno,
                             item_name = i.item_name
                         };
            // The search text is applied before paging through the filters passed to
            // Repository.Query, so total reflects it; it is applied again here to the joined
            // item details.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // This runs after paging, so it can only remove rows from the page already fetched
                // and never brings in other rows.
                result = result.Where(x => x.item_no.Contains(query.Trim())
                                           ||
                                           x.item_subno.Contains(query.Trim())
                                           ||
                                           x.item_name.Contains(query.Trim()));
            }
            return result.ToList();
        }

        /// <summary>
        /// 查询所有非子节点区域数据
        /// </summary>
        public List<BranchAreaDTO> QueryBranchAreaParents(bool isArea,
                                                            string areaNo,
                                                            Dictionary<string, object> queryParams,
                                                            string pid,
                                                            string currentOperId)
        {
            // The values must support a dynamic ToObject<string> call, as JSON tokens do. A
            // missing key yields "".
            string tradeType = queryParams.ContainsKey("tradeType") ? ((dynamic)queryParams["tradeType"]).ToObject<string>() : "";
            string filterType = queryParams.ContainsKey("filterType") ? ((dynamic)queryParams["filterType"]).ToObject<string>() : "";
            
            var query = Repository.t_bd_branch_area.AsQueryable();
            // There are three cases. If pid is given, its children are returned. If there is no
            // pid and isArea is set with a non-blank areaNo, only the area whose code equals the
            // trimmed areaNo is returned. Otherwise the top-level areas are returned, meaning
            // those whose parent is null or "".
            if (string.IsNullOrEmpty(pid.Trim()))
            {
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    query = query.Where(p => p.branch_clsno.Equals(areaNo.Trim()));
                }
                else
                {
                    query = query.Where(e => e.branch_cls_parent == null || e.branch_cls_parent == "");
                }
            }
            else
            {
                // pid is compared untrimmed here, although only its trimmed form was tested for
                // emptiness.
                query = query.Where(e => e.branch_cls_parent == pid);
            }
            var queryResult = query.OrderBy(c => c.branch_cls_parent);

            var result = queryResult.Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno,
                name ="["+c.branch_clsno.Trim()+"]"+c.branch_clsname,
                pid = c.branch_cls_parent
            });

            return result.ToList();
        }

        /// <summary>
        /// 选择所有单据类型
        /// </summary>
        /// <param name="id">单据类型编号</param>
        public List<TransTypeDTO> QueryTransTypeById(string id)
        {
            // A blank id returns null, not an empty list, so callers must check for null.
            if(string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            List<string> lst = new List<string> { "PI", "RO", "GI", "GO", "SO", "RI", "CS", "DI", "LP", "PT", "IO", "OO", "DO", "PD" };
            // The id is matched as a substring and limited to the fixed set of fourteen codes. For
            // example, id "O" returns RO, GO, SO, IO, OO and DO.
            var query = Repository.t_sys_sheet_no.Where(o => o.sheet_id.Contains(id.Trim()) && lst.Contains(o.sheet_id));
            query = query.OrderBy(o => o.sheet_id);
            var result = from o in query
                         select new TransTypeDTO
                         {
                             id = o.sheet_id,
                             name = o.sheet_name.Trim()
                         };

            return result.ToList();
        }

        /// <summary>
        /// 选择所有单据类型页
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="total">总记录数</param>
        public List<TransTypeDTO> QueryTransTypes(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_sys_sheet_no, bool>>> filters = new List<System.Linq.Expressions.Expression<Func<t_sys_sheet_no, bool>>>();
            List<string> lst = new List<string> { "PI", "RO", "GI", "GO", "SO", "RI", "CS", "DI", "LP", "PT", "IO", "OO", "DO", "PD" };
            // The whitelist filter is always added, so even an empty query returns only these
            // fourteen codes. A non-empty query then narrows them by code or by sheet name.
            filters.Add(e=>lst.Contains(e.sheet_id));
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                filters.Add(e => e.sheet_id.Contains(query.Trim()) || e.sheet_name.Contains(query.Trim()));
            }
            // Pages are ordered by sheet_id, and total counts the rows left after both filters.
            var queryResult = Repository.Query(filters, e => e.sheet_id, true, pageIndex, pageSize, out total);

            var result = from e in queryResult
                         select new TransTypeDTO
                         {
                             id = e.sheet_id,
                             name = e.sheet_name.Trim()
                         };

            return result.ToList();
        }
    }
}
