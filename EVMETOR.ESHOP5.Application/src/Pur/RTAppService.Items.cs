/*
 * Looks up items by item number for a purchase sheet, turns them into grid DTOs, and maps sort
 * keys for sheet listings. GetItems runs the base item query, checks the main supplier and item
 * type, validates and de-duplicates the rows, and rejects bundles. It then hands the distinct rows
 * to getItemsEx, which fills custom attribute names and converts and refreshes the DTOs. Any
 * failed check returns 0 with the reason in msg; success returns the number of DTOs built.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur;
using System.Dynamic;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// itemDTO is cleared first, so it stays null on every path that returns 0 before the
        /// conversion step.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out List<RTItemDTO> itemDTO, ref string msg, string gridPattern = "Standard")
        {
            itemDTO = null;
            bool isProCodeOpen = SysSettingSrv.IsProCodeOpen();

            bool useSupply = _poSetSrv.UseMainSupply();
            var posPluFreshNo = _poSetSrv.PosPluFreshNo();
            // Missing keys fall back to defaults: partial match, an empty item number and no
            // item-type filter.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            var itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            var requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";

            bool MergeResult = false;
            // Without exact match the item number becomes a LIKE pattern: for example AB12 becomes
            // %AB12%, which is sent as @itemno to the SQL built below.
            if (!isItemExactMatch)
            {
                itemNo = "%" + itemNo + "%";
            }

            List<SqlParameter> listParams = new List<SqlParameter>()
              {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
              };
            string whereSQL = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo, gridPattern);
            var items = Repository.QueryReadUncommitted<InnerItemInfo>(whereSQL, listParams.ToArray()).ToList();
            // Strips the wildcards again so messages show the number as typed; a number entered
            // with leading or trailing % characters loses those as well.
            itemNo = itemNo.Trim(new char[] { '%' });

            // The main-supplier check runs only when the query finds exactly one row and the
            // main-supply setting is on; several rows, or the setting being off, go through
            // ValidItemSup instead.
            if (items.Count == 1 && useSupply != false && !MergeResult)
            {
                var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
                // Keeps the row only if its main supplier equals supplyNo; when the supplyNo key
                // is absent, the comparison is against an empty string.
                items = items.Where(p => p.main_supcust == supplyNo).ToList();

                if (items.Count == 0)
                {
                    msg = "该商品【" + itemNo + "】的主供应商与当前选择的供应商不符！";
                    return 0;
                }
                if (!String.IsNullOrEmpty(filterItemNoType))
                {
                    // The filter is matched as a substring, so a filter of "12" drops rows whose
                    // combine_sta is "1", "2" or "12".
                    items = items.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                    if (items.Count == 0)
                    {
                        string type = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + type + "】,不允许" + type + "发生业务！";
                        return 0;
                    }
                }
            }
            else//为了用户商品选择窗口的统一以及不太逻辑的判断逻辑。因此这里面与上面options.userSupply里面的逻辑有重复的地方。看起来有些奇怪
            {
                if (ValidItemSup(itemNo, curOperId, queryParams, ref msg) == 0)
                    return 0;
            }

            List<InnerItemInfo> validItems = null;
            // ValidateItems returns 0 on failure and supplies the surviving rows through
            // validItems.
            var validateItemsResult = ValidateItems(items, itemNo, out validItems, ref msg);
            if (validateItemsResult == 0) return 0;

            var distItems = DistinctQueryableItems(validItems, gridPattern);
            // Only the first distinct row is checked for the bundle type, and combine_sta "1"
            // there rejects the whole lookup.
            var firstItem = distItems.First();

            if (String.Equals(firstItem.combine_sta, "1"))
            {
                msg = "款号【" + itemNo + "】类型为捆绑商品, 不允许发生业务！";
                return 0;
            }

            getItemsEx(ref itemDTO, ref msg, isProCodeOpen, distItems);
            // The result is the count of converted DTOs, not the count of rows returned by the
            // query.
            return itemDTO.Count;
        }

        /// <summary>
        /// Maps each distinct row one to one; spec and purchase_spec are both taken from
        /// purchase_spec, tax from purchase_tax, and cost_price from the average cost.
        /// </summary>
        protected List<RTItemDTO> Convert2ItemDTO2New(List<DistinctInnerItemInfo> items)
        {
            var itemDTOs = items.Select(item => new RTItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_brand = item.item_brand,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                item_clsno = item.item_clsno,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                purchase_spec = item.purchase_spec,
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                item_picture = item.item_picture,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                package_ratio = item.package_ratio              
            }).ToList();

            return itemDTOs;
        }
        /// <summary>
        /// Replaces itemDTO with a newly converted list, so any list the caller passed in is
        /// discarded.
        /// </summary>
        private void getItemsEx(ref List<RTItemDTO> itemDTO, ref string msg, bool isProCodeOpen, DistinctInnerItemInfo item)
        {
            if (isProCodeOpen)
            {
                // A failure to fill custom attribute names does not stop the lookup; the error is
                // appended to msg as "previous;label:error" and conversion still goes ahead.
                try
                {
                    CompleteProCodeName(item);
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            itemDTO = Convert2ItemDTO2(item);

            // Each DTO is refreshed in place after conversion, so the refresh sees the mapped
            // values.
            itemDTO.ForEach(e => {
                RefreshItemDTO(e);
            });
        }

        /// <summary>
        /// Returns null for a null or empty sort, and orders by sheet_no for any key not listed
        /// below.
        /// </summary>
        protected override Expression<Func<t_pm_sheet_master, object>> CreateOrderByExpressionByVoucher(string sort)
        {
            Expression<Func<t_pm_sheet_master, object>> expr = null;
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        expr = e => e.sheet_no;
                        break;

                    case "order_status":
                        expr = e => e.order_status;
                        break;

                    case "work_date":
                        // work_date is wrapped in an anonymous object holding that single member
                        // rather than returned directly.
                        expr = e => new { e.work_date };
                        break;

                    case "supply_name":
                        // Sorting by supplier name actually orders by the supplier number column.
                        expr = e => e.supcust_no;
                        break;

                    case "memo":
                        expr = e => e.memo;
                        break;

                    default:
                        expr = e => e.sheet_no;
                        break;
                }
            }
            return expr;
        }
    }
}
