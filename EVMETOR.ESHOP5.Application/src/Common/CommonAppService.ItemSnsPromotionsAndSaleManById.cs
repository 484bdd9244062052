/*
 * Serves lookup queries for item serial numbers, promotion rule types, promotion ranges and active
 * salespeople. Each method builds a list of filter expressions and passes it, with rule_no or
 * item_no as the sort key, to Repository.Query, then projects the rows into DTOs. The paged
 * variants also return a total. In the by-id methods a blank input returns null, while in the
 * paged methods it means no filter. Trim is called on every argument directly, so callers must not
 * pass null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
              
        /// <summary>
        /// 商品SN查询
        /// </summary>
        public List<ItemSnDTO> QueryItemSns(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_im_item_sn, bool>>> whereLambda =
                new List<System.Linq.Expressions.Expression<Func<t_im_item_sn, bool>>>();
            // A blank or whitespace-only query adds no filter, so the page covers all serials
            // ordered by item_no.
            if (!string.IsNullOrEmpty(query.Trim()))
            { whereLambda.Add(e => e.item_sn.Contains(query.Trim())); }
            // Paging and the total apply to serial rows before the join below, so total counts
            // serials rather than joined results.
            var items = Repository.Query(whereLambda, e => e.item_no, true, pageIndex, pageSize, out total);
            // The left join keeps each serial even when no item info row has its item_no.
            return
                (from sn in items
                 join i in Repository.t_bd_item_info on sn.item_no equals i.item_no into left1
                 from item in left1.DefaultIfEmpty()
                 select new ItemSnDTO
                 {
                     // The DTO id carries the serial number itself, not the item number.
                     id = sn.item_sn,
                     item_name = item.item_name,
                     item_no = item.item_no
                 }).ToList();
        }

        /// <summary>
        /// 通过编号查找促销类型
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<PromotionTypeDTO> QueryPromotionTypeById(string id)
        {
            // A whitespace-only id returns null rather than an empty list, so callers must check
            // for null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>> whereLambda =
                new List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>>();
            // Contains makes this a substring match, so one id can match several rules; for
            // example "01" matches both "010" and "101".
            whereLambda.Add(e => e.rule_no.Contains(id.Trim()));
            var results = Repository.Query(whereLambda, e => e.rule_no, true);

            return (from o in results
                    select new PromotionTypeDTO
                    {
                        id = o.rule_no,
                        name = o.rule_describe
                    }).Distinct().ToList();
        }

        /// <summary>
        /// 查找促销类型
        /// </summary>
        /// <returns></returns>
        public List<PromotionTypeDTO> QueryPromotionTypes(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>> whereLambda =
                new List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // The query text is matched as a substring of either the rule number or the rule
                // description.
                whereLambda.Add(e => e.rule_no.Contains(query.Trim()) || e.rule_describe.Contains(query.Trim()));
            }
            // Paging applies to rule rows before Distinct runs, so a page may yield fewer entries
            // than pageSize. The total counts rules, not returned entries.
            var results = Repository.Query(whereLambda, e => e.rule_no, true, pageIndex, pageSize, out total);
            return (from e in results
                    select new PromotionTypeDTO
                    {
                        id = e.rule_no,
                        name = e.rule_describe
                    }).Distinct().ToList();
        }

        /// <summary>
        /// 通过编号查找促销范围
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<PromotionTypeDTO> QueryPromotionRangeById(string id)
        {
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>> whereLambda =
                new List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>>();
            whereLambda.Add(e => e.rule_no.Contains(id.Trim()));
            var results = Repository.Query(whereLambda, e => e.rule_no, true);

            var res = (from o in results
                       select new PromotionTypeDTO
                       {
                           // Both id and name start as the raw range_flag code. The name is
                           // replaced with display text only after Distinct, so de-duplication
                           // works on the codes.
                           id = o.range_flag,
                           name = o.range_flag
                       }).Distinct().ToList();
            // The conversion runs in memory on the materialized list, so PromotionRangeConvert
            // does not have to translate into a store query.
            res.ForEach(e => e.name = PromotionRangeConvert(e.name));
            return res;
        }

        public List<PromotionTypeDTO> QueryPromotionRanges(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>> whereLambda =
                new List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                whereLambda.Add(e => e.rule_no.Contains(query.Trim()) || e.rule_describe.Contains(query.Trim()));
            }
            // As with rule types, paging counts rule rows. Several rules on one page can share a
            // range_flag, so the result may be shorter than pageSize.
            var results = Repository.Query(whereLambda, e => e.rule_no, true, pageIndex, pageSize, out total);

            var res = (from e in results
                       select new PromotionTypeDTO
                       {
                           id = e.range_flag,
                           name = e.range_flag
                       }).Distinct().ToList();
            res.ForEach(e => e.name = PromotionRangeConvert(e.name));
            return res;
        }

        /// <summary>
        /// 查询销售人员
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<SaleManDTO> QuerySaleManById(string id)
        {
            IQueryable<SaleManDTO> items;
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            // This reads t_rm_saleman directly without paging. It keeps only rows whose
            // sale_status is not "1", matches sale_id by substring and orders by sale_id.
            items = from o in Repository.t_rm_saleman
                    where o.sale_id.Contains(id.Trim()) && o.sale_status != "1"
                    orderby o.sale_id
                    select new SaleManDTO
                    {
                        // The id keeps sale_id as stored, while the name and branch_no are
                        // trimmed.
                        id = o.sale_id,
                        name = o.sale_name.Trim(),
                        branch_no = o.branch_no.Trim()
                    };
            // The query runs here, when the results are materialized into a list.
            return items.ToList();
        }
    }
}
