/*
 * Finds the goods a user can pick for a sheet, filtered by category ("cls"), brand or supplier,
 * and returns them as YPItemDTO rows with a total count. The first LoadSelectItems builds a query
 * through the GetItemsBy… helpers, removes duplicates in DistinctQueryableItems, counts the
 * result, optionally pages it by item number and converts it. The overload with gridPattern
 * instead takes SQL text from the …SQL helpers, binds three parameters, runs the query, fills
 * barcode stock quantities and sorts the rows in memory through SortList. CompleteProCodeName
 * fills the six promotion codes of one item from the price service.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        /// <summary>
        /// 补全商品促销码数据
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual void CompleteProCodeName(DistinctInnerItemInfo item)
        {
            // GetProcodeName takes a list, so the single item number is wrapped in one. Only the
            // first returned row is used, and when nothing comes back the item's promotion codes
            // are left unchanged.
            List<string> items = new List<string>();
            items.Add(item.item_no);
            var procodes = _priceSrv.GetProcodeName(items);
            var procode = procodes.FirstOrDefault();
            if (procode != null)
            {
                item.pro_code1 = procode.pro_code1;
                item.pro_code2 = procode.pro_code2;
                item.pro_code3 = procode.pro_code3;
                item.pro_code4 = procode.pro_code4;
                item.pro_code5 = procode.pro_code5;
                item.pro_code6 = procode.pro_code6;
            }
        }
        /// <summary>
        /// 加载可供选择的商品
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<YPItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<YPItemDTO> items = new List<YPItemDTO>();
            total = 0;
            IQueryable<InnerItemInfo> innerItems = null;
            // The type chooses the filter, and id is the category, brand or supplier key for that
            // filter. Any other type leaves innerItems null.
            switch (type)
            {
                case "cls":
                    innerItems = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    innerItems = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    innerItems = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            }

            var itemsDistinct = DistinctQueryableItems(innerItems);
            // The total is counted before paging, so it reports every distinct item rather than
            // the size of the returned page.
            total = itemsDistinct.Count();
            var results = itemsDistinct;
            if (pageIndex != null && pageSize != null)
            {
                // Paging happens only when both values are given, with a stable order by item
                // number. For example, pageSize 20 and pageIndex 3 skip 40 rows and take 20, so
                // pageIndex is 1-based.
                results = itemsDistinct.OrderBy(i => i.item_no).Skip(pageSize.GetValueOrDefault() * (pageIndex.GetValueOrDefault() - 1))
                    .Take(pageSize.GetValueOrDefault());
            }
            var temp = Convert2ItemDTO(results).ToList();
            if (temp != null && temp.Count > 0)
            {
                items.AddRange(temp);
            }
            return items;
        }
        /// <summary>
        /// 对可选择商品集合去重，商品分单品、组合装、退货赠品三大类，数据保留以单品优先，若单品不满足则取组合装，
        /// 如果无组合装则取退货赠品，数据按以上逻辑整理：
        /// 同一商品属性又是单品又是退货赠品，则显示单品；
        /// 同一商品属性又是组合装又是退货赠品，则显示组合装
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // Copies every field into the distinct type so that InnerItemInfoComparer can compare
            // the rows. A null sale_price becomes 0 here.
            var list = items.Select(i => new DistinctInnerItemInfo()
            {
                item_no = i.item_no,
                valid_days = i.valid_days,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                main_supcust = i.main_supcust,
                purchase_spec = i.purchase_spec,
                shipment_spec = i.shipment_spec,
                purchase_tax = i.purchase_tax,
                sale_tax = i.sale_tax,
                combine_sta = i.combine_sta,
                item_stock = i.item_stock,
                status = i.status,
                stock_type = i.stock_type,
                branch_no = i.branch_no,
                sale_flag = i.sale_flag,
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price ?? 0,
                vip_price = i.vip_price,
                scheme_price = i.scheme_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8,
                product_area = i.product_area,
                stock_qty = i.stock_qty,
                avg_cost = i.avg_cost
            });
            // Enumerable.Distinct keeps the first row of each group that the comparer treats as
            // equal. Which fields decide equality is set by InnerItemInfoComparer, so the input
            // order decides which duplicate survives.
            return list.Distinct(new InnerItemInfoComparer()).ToList();
        }

        /// <summary>
        /// The SQL-based overload. gridPattern defaults to "Standard" and is passed to the SQL
        /// builders and to SetBarcodeStockQty. Here total is the number of rows the query returns.
        /// </summary>
        public List<YPItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo,
            int? pageIndex, int? pageSize, out int total, string gridPattern= "Standard")
        {
            List<YPItemDTO> items = new List<YPItemDTO>();
            total = 0;
            var sql = string.Empty;
            switch (type)
            {
                case "cls":
                    sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                case "brand":
                    sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                case "supply":
                    sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                default:
                    break;
            }
            // Reads the item-number filter from the query parameters and uses an empty string when
            // it is missing. Unless an exact match is asked for, the value is wrapped in %
            // wildcards, so "abc" becomes "%abc%".
            string value = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            if (!isItemExactMatch)
            {
                value = "%" + value + "%";
            }
            // The parameter names must match the ones the SQL builders put into their text.
            // stockNo is bound to @branchno, and id is trimmed, with null becoming an empty
            // string.
            List<SqlParameter> sqlParameters = new List<SqlParameter>
            {
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",value),
                new SqlParameter("@id",(id ?? string.Empty).Trim())
            };

            // The rows are read into a list at once, so the barcode and sort steps below work in
            // memory.
            var results = Repository.QueryReadUncommitted<YPItemDTO>(sql, sqlParameters.ToArray()).ToList();
            if (results != null && results.Count > 0)
            {
                // Stock quantities are filled before SortList runs, so the sort sees the finished
                // rows. total is set after sorting, and sorting does not change the count.
                SetBarcodeStockQty(results, stockNo, gridPattern);
                results = SortList(results, dicQueryParams);
                total = results.Count;
                items.AddRange(results);
            }
            return items;
        }

        /// <summary>
        /// Sorts by the column named in the "sort" parameter. The direction comes from "order":
        /// only "asc" sorts ascending, and any other value sorts descending. When "sort" is
        /// present, "order" must be present as well, because the indexer reads it directly.
        /// </summary>
        protected virtual List<YPItemDTO> SortList(List<YPItemDTO> items, Dictionary<string, dynamic> dicQueryParams)
        {
            string sortName;
            Func<YPItemDTO, object> orderbyFunc = null;
            if (dicQueryParams.ContainsKey("sort"))
            {
                // A null sort value falls back to item_no.
                sortName = dicQueryParams["sort"]!=null ?Convert.ToString(dicQueryParams["sort"]):"item_no";
                var sortValue = dicQueryParams["order"]!=null? dicQueryParams["order"].ToObject<string>():"";
                bool val = sortValue == "asc";
                // Only these eight columns are recognised, and an unknown name sorts by item_no.
                switch (sortName)
                {
                    case "item_no":
                        orderbyFunc = e => e.item_no;
                        break;
                    case "item_subno":
                        orderbyFunc = e => e.item_subno;
                        break;
                    case "item_name":
                        orderbyFunc = e => e.item_name;
                        break;
                    case "unit_no":
                        orderbyFunc = e => e.unit_no;
                        break;
                    case "item_size":
                        orderbyFunc = e => e.item_size;
                        break;
                    case "item_rem":
                        orderbyFunc = e => e.item_rem;
                        break;
                    case "price":
                        orderbyFunc = e => e.price;
                        break;
                    case "stock_qty":
                        orderbyFunc = e => e.stock_qty;
                        break;
                    default:
                        orderbyFunc = e => e.item_no;
                        break;
                }
                // For example, sort "price" with order "desc" returns the highest price first.
                items = val ? items.OrderBy(orderbyFunc).ToList() : items.OrderByDescending(orderbyFunc).ToList();
            }
            else
            {
                // Without a "sort" key, rows are ordered by item number ascending.
                orderbyFunc = e => e.item_no;
                items = items.OrderBy(orderbyFunc).ToList();
            }
            return items;
        }
    }
}
