/*
 * Loads the item list for a selection grid, filtered by category, brand or supplier code. A
 * type-specific method builds the SQL, and an item-number pattern is derived from the query
 * parameters. The list comes from the cache, under a key made of pattern, id and type, or else
 * from running that SQL and filling barcode stock quantities. It is then sorted by the query
 * parameters and converted, and total receives its count.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 装载Items
        /// </summary>
        /// <param name="type">cls or brand or supply</param>
        /// <param name="id">大类编码 or 品牌编码 or 供应商编码</param>
        /// <param name="stockNo">当前仓库编码</param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total">目标仓库商品总数量</param>
        /// <param name="gridPattern">表格类型</param>
        /// <returns></returns>
        public override List<RTItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total, string gridPattern = "Standard")
        {
            var rt = new List<RTItemDTO>();
            // total must be set before any return because it is an out parameter; it stays 0 when
            // nothing matches.
            total = 0;
            var sql = string.Empty;
            // For any type other than the three listed, sql stays empty.
            switch (type)
            {
                //大类
                case "cls":
                    sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                //品牌
                case "brand":
                    sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
                //供应商
                case "supply":
                    sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, gridPattern);
                    break;
            }

            // A missing itemNo key gives an empty string, and exact matching defaults to false.
            string itemno = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;

            if (!isItemExactMatch)
            {
                // For example, "A01" becomes "%A01%", and an empty item number becomes "%%".
                itemno = "%" + itemno + "%";
            }

            List<RTItemDTO> itemList = null;
            // The key uses the wrapped pattern, so exact and non-exact searches for the same code
            // are cached under different keys.
            if (_cache.Get($"{itemno}_{id}_{type}_ItemListCache") != null)
            {
                itemList = _cache.Get($"{itemno}_{id}_{type}_ItemListCache") as List<RTItemDTO>;
            }

            if (itemList == null)
            {
                var paramsList = new List<SqlParameter>
                    {
                        new SqlParameter("@branchno", stockNo),
                        new SqlParameter("@itemno", itemno),
                        new SqlParameter("@id", id.Trim())
                    };

                //获取条件匹配的商品列表
                itemList = Repository.Database.SqlQuery<RTItemDTO>(sql, paramsList.ToArray()).ToList();
                // Stock quantities are filled only on freshly queried lists, not on cached ones.
                SetBarcodeStockQty(itemList, gridPattern);

            }
            else
            {
                // A cached list is used only once, because its entry is removed on the hit that
                // reads it.
                _cache.Remove($"{itemno}_{id}_{type}_ItemListCache");
            }

            //根据单据中自定义规则排序
            //商品
            itemList = SortList(itemList, dicQueryParams);

            //转换为list-按当前品牌/分类/供应商，匹配到的商品集合
            itemList = Convert2ItemDTO_New(itemList);


            // A null or empty list after conversion leaves total at 0 and returns an empty list.
            if (itemList != null && itemList.Count() > 0)
            {
                total = itemList.Count();
                rt.AddRange(itemList);
            }

            return rt;
        }


    }
}
