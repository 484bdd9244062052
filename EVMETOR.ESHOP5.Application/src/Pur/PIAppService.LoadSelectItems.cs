/*
 * Loads the items a purchase document can pick from, grouped by class, brand or supplier and
 * filtered by item number. A SQL builder is chosen by type, and the item-number filter becomes a
 * LIKE pattern unless exact matching is requested. A cached list is used once and evicted;
 * otherwise the query runs and stock quantities are set. Either way the list is sorted, converted
 * and returned with its count.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService:PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO,BaseBarcodeQtyDTO,
        t_pm_sheet_master,t_pm_sheet_detail>
    {
        public override List<PIItemDTO> LoadSelectItems(string type, string id, string stockNo,
            Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex,
            int? pageSize, out int total, string gridPattern="Standard")
        {
            List<PIItemDTO> dtoList = new List<PIItemDTO>();
            total = 0;
            string sqlText = string.Empty;
            // Only "cls", "brand" and "supply" build a query; any other type leaves sqlText empty.
            switch (type)
            {
                case "cls":
                    sqlText = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                case "brand":
                    sqlText = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                case "supply":
                    sqlText = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                default:
                    break;
            }
            // A missing itemNo key gives an empty filter; dicQueryParams itself must not be null.
            string like = Convert.ToString((dicQueryParams.ContainsKey("itemNo"))?dicQueryParams["itemNo"]:"");
            bool isExactMateInput = dicQueryParams.ContainsKey("isItemExactMatch")
                ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"])
                : false;
            // Without exact match the filter is wrapped for a contains search, e.g. "123" becomes
            // "%123%", and the cache key carries the wildcards too.
            if (!isExactMateInput)
            {
                like = "%" + like + "%";
            }
            List<PIItemDTO> tempList = null;

            //先从缓存中捞出
            if (_cache.Get("PI_" + like + "_" + id + "_" + type + "_ItemListCache") != null)
            {
                //缓存中取到
                tempList = _cache.Get("PI_" + like + "_" + id + "_" + type + "_ItemListCache") as List<PIItemDTO>;

            }
            // The cache key ignores stockNo and gridPattern, and a hit is removed below, so a
            // repeated call queries the database.
            if (tempList == null)
            {
                if (dicQueryParams.ContainsKey("sort"))
                {
                    string sort = dicQueryParams["sort"] != null ? Convert.ToString(dicQueryParams["sort"]) : "item_no";
                    string order = dicQueryParams.ContainsKey("order") && dicQueryParams["order"] != null
                        ? dicQueryParams["order"].ToObject<string>()
                        : "";
                }
                // @branchno takes stockNo, not currentBranchNo, and id must be non-null for Trim.
                List<SqlParameter> sqlParams = new List<SqlParameter>()
            {
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",like),
                new SqlParameter("@id", id.Trim())
            };
                tempList = Repository.Database.SqlQuery<PIItemDTO>(sqlText, sqlParams.ToArray())
                    .ToList();
                // Only freshly queried rows get stock quantities; cached rows keep what they held.
                SetBarcodeStockQty(tempList, gridPattern);
            }
            else
            {
                _cache.Remove("PI_" + like + "_" + id + "_" + type + "_ItemListCache");
            }
           
            tempList =SortList(tempList,dicQueryParams);
            tempList = Convert2ItemDTO_New(tempList);
            if (tempList != null && tempList.Count > 0)
            {
                // total is the full converted count, since no page slicing happens here.
                total = tempList.Count;
                dtoList.AddRange(tempList);
            }
            return dtoList;

        }
    }
}
