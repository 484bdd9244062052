/*
 * Builds the item list a user picks from when filling a purchase order. The query is chosen by
 * selection type (category, brand or supplier), and the item-number filter is wrapped in LIKE
 * wildcards unless exact match is requested. A cached list is used once and then dropped;
 * otherwise the query runs and barcode stock quantities are filled in. The result is then sorted,
 * converted and counted.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Every row found is returned; total is set to the final list count, or stays 0 when
        /// nothing is found.
        /// </summary>
        public override List<POItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo,
            int? pageIndex, int? pageSize, out int total, string gridPattern = "Standard")
        {
            var itemDTOs = new List<POItemDTO>();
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
            }
            string itemNos = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            var isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? dicQueryParams["isItemExactMatch"].TryBool() : false;
            // For example, itemNo "A12" becomes "%A12%" for a partial match; a missing itemNo
            // becomes "%%".
            if (!isItemExactMatch)
            {
                itemNos = "%" + itemNos + "%";
            }
            List<POItemDTO> list = null;
            // The cache key uses the item filter after wildcards, plus id and type, so "A12" and
            // "%A12%" map to different entries.
            if ((_cache.Get("PO_" + itemNos + "_" + id + "_" + type + "_ItemListCache")) != null)
            {
                list = (_cache.Get("PO_" + itemNos + "_" + id + "_" + type + "_ItemListCache")) as List<POItemDTO>;
            }
            if (list == null)
            {
                List<SqlParameter> parameters = new List<SqlParameter>()
                {
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNos),
                    new SqlParameter("@id", id.Trim())
                };
                // The three type-specific queries share the parameters @branchno, @itemno and @id;
                // id is trimmed first.
                list = Repository.Database.SqlQuery<POItemDTO>(sql, parameters.ToArray()).ToList();
                SetBarcodeStockQty(list, gridPattern);
            }
            else
            {
                // Removing the entry after one read means the next identical call runs the query
                // again.
                _cache.Remove("PO_" + itemNos + "_" + id + "_" + type + "_ItemListCache");
            }


            // The list is sorted before conversion, using the options in dicQueryParams.
            list = SortList(list, dicQueryParams);
            list = Convert2ItemDTO_New(list);
            if (list != null && list.Count > 0)
            {
                total = list.Count;
                itemDTOs.AddRange(list);
            }
            return itemDTOs;
        }
    }
}
