/*
 * Loads the items for a purchase sheet's selection list, filtered by category, brand or supplier.
 * A type-specific helper builds the SQL, and the item-number filter becomes a wildcard pattern. A
 * cached list keyed by pattern, id and type is used once and then dropped; otherwise the SQL runs
 * and barcode stock quantities are filled in. The list is then sorted, converted and counted into
 * the result.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur {
    public partial class ROAppService
        : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail> {

        /// <summary>
        /// 加载ListView中的数据
        /// type:"cls"分类、"brand"品牌、"supply"供应商
        /// id:当type不为空时,id为分类或品牌或供应商编码
        /// </summary>
        public override List<ROItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams
            , string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total, string gridPattern = "Standard") {
            List<ROItemDTO> listItemsDTO = new List<ROItemDTO>();
            total = 0;
            string sql = string.Empty;
            // Any type other than the three known values leaves sql empty, which yields an empty
            // list on a cache miss.
            switch (type) {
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

            string strItemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");
            bool isItemExactMatch = (dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false);
            // Unless exact match is requested, the filter is wrapped in wildcards, e.g. "123"
            // becomes "%123%"; a missing itemNo gives "%%".
            if (!isItemExactMatch) {
                strItemNo = "%" + strItemNo + "%";
            }

            List<ROItemDTO> listItems = null;
            // The cache key joins pattern, id and type, e.g. "%123%_05_cls_ItemListCache".
            if (_cache.Get(strItemNo + "_" + id + "_" + type + "_ItemListCache") != null) {
                listItems = _cache.Get(strItemNo + "_" + id + "_" + type + "_ItemListCache") as List<ROItemDTO>;
            }
            if (listItems == null) {
                if (dicQueryParams.ContainsKey("sort")) {
                    Convert.ToString(dicQueryParams["sort"] == null ? "item_no" : dicQueryParams["sort"].ToString());
                    Convert.ToString(dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>());
                }
                List<SqlParameter> sqlParameters = new List<SqlParameter> {
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", strItemNo),
                    new SqlParameter("@id", id.Trim())
                };
                // stockNo is bound as @branchno and id is trimmed before binding as @id.
                listItems = string.IsNullOrEmpty(sql) ? new List<ROItemDTO>() : Repository.Database.SqlQuery<ROItemDTO>(sql, sqlParameters.ToArray()).ToList();
                SetBarcodeStockQty(listItems, gridPattern);
            } else {
                // A cache hit is used only once: removing the entry makes the next call with the
                // same key query the database.
                _cache.Remove(strItemNo + "_" + id + "_" + type + "_ItemListCache");
            }
            listItems = this.SortList(listItems, dicQueryParams);

            listItems = Convert2ItemDTO_New(listItems);
            if (listItems != null && listItems.Count > 0) {
                // total counts all converted items and stays 0 when conversion returns null or an
                // empty list.
                total = listItems.Count;
                listItemsDTO.AddRange(listItems);
            }
            return listItemsDTO;
        }


    }
}
