/*
 * Builds item queries for drop-down selection lists. Each query starts from GetItemsByBaseWhere,
 * which gets the caller's query parameters, operator and branch. The query helpers then narrow it
 * by class-number prefix, free-text search, brand or main supplier, and return it unexecuted.
 * LoadSelectItems counts the base query's matches, can page them, and copies them into ItemDTO
 * objects.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin;


namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共服务的实现
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 加载下拉式选择框的
        /// </summary>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="total">记录数</param>
        public virtual List<ItemDTO> LoadSelectItems(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<ItemDTO> itemList = new List<ItemDTO>();
            total = 0;

            var insQuery = from i in GetItemsByBaseWhere(dicQueryParams, currentOperId, currentBranchNo)
                           select i;

            // The total is counted before paging, so it reports every matching record rather than
            // only the rows on the returned page.
            total = insQuery.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Paging applies only when both pageIndex and pageSize are given, and pageIndex
                // counts from 1: pageIndex 3 with pageSize 20 skips 40 rows and takes the next 20.
                // The sort on item_no gives Skip a fixed order; without both values, every match
                // is returned unsorted.
                insQuery = insQuery.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            // Only these eight fields reach the DTO; other item columns are not loaded into the
            // result.
            var datas = from i in insQuery
                        select new ItemDTO
                        {
                            item_no = i.item_no,
                            item_name = i.item_name,
                            item_subno = i.item_subno,
                            item_size = i.item_size,
                            item_rem = i.item_rem,
                            item_supcust = i.item_supcust,
                            sale_price = i.sale_price,
                            product_area = i.product_area,
                        };

            List<ItemDTO> itemsList = datas.ToList();

            // A query with no matches leaves the list empty rather than returning null.
            if (itemsList != null && itemsList.Count > 0)
            {
                itemList.AddRange(itemsList);
            }

            return itemList;
        }

        protected virtual IQueryable<t_bd_item_info> GetItemsByClsNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> query;

            query = GetItemsByBaseWhere(dicQueryParams, curOperId, curBranchNo);

            // A whitespace-only id adds no filter, so every item from the base query is returned.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Prefix match on the class number: id "01" keeps items whose item_clsno is "0102"
                // or "01".
                query = query.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            }

            return query;
        }


        protected virtual IQueryable<t_bd_item_info> GetItemsByItemNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> query;

            query = GetItemsByBaseWhere(dicQueryParams, curOperId, curBranchNo);

            // The search text comes from the "query" key; if that key is absent or its value is
            // empty, no text filter is added.
            string query1 = dicQueryParams.ContainsKey("query") ? System.Convert.ToString(dicQueryParams["query"]) : "";

            if (!string.IsNullOrEmpty(query1))
            {
                // An item matches if the text appears anywhere in its number, name, sub-number or
                // item_rem.
                query = query.Where(i => i.item_no.IndexOf(query1) >= 0 || i.item_name.IndexOf(query1) >= 0 || i.item_subno.IndexOf(query1) >= 0 || i.item_rem.IndexOf(query1) >= 0);
            }
            return query;
        }

        protected virtual IQueryable<t_bd_item_info> GetItemsByBrandNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> query;
            string brand_level;
            query = GetItemsByBaseWhere(dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The system setting "brand_one_level_6bit" is read with a default of "0". Only
                // the value "1" selects an exact brand match; any other value selects a prefix
                // match on item_brand.
                brand_level = _sysSet.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(brand_level))
                {
                    query = query.Where(i => i.item_brand == id);
                }
                else
                {
                    query = query.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }

            return query;
        }

        protected virtual IQueryable<t_bd_item_info> GetItemsBySupplyNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> query;

            query = GetItemsByBaseWhere(dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The supplier filter needs an exact match on main_supcust, not a prefix.
                query = query.Where(i => i.main_supcust == id);
            }

            return query;
        }
    }
}
