/*
 * Resolves a typed or scanned goods code into one sheet item for a stock, or into a count of
 * candidates for the client to choose from. GetItemsByParent reads its options from queryParams,
 * rewrites fresh-item barcodes to their PLU code, builds a capped query, filters and validates the
 * rows, and dedupes them. When a single item is settled on, getItemsEx adds prices, the discount
 * and fresh quantities and returns the DTO. The return value is 0 for nothing usable (msg may
 * explain), 1 when itemDTO is filled, or otherwise the number of distinct candidates.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        /// 获取符合条件的商品
        /// <summary>
        /// 获取符合条件的商品
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Int32 GetItemsByParent(String stockNo, Dictionary<String, Object> queryParams, string curOperId, string curBranchNo, out DYItemDTO itemDTO, ref String msg)
        {
            itemDTO = null;
            // Each option falls back to a default when its key is absent, e.g. a missing
            // popPageSizeSet caps the query at 200 rows.
            bool isItemExactMatch = SIConverter.TryBool(queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"] : false);
            Int32 popPageSizeSet = SIConverter.TryInt(queryParams.ContainsKey("popPageSizeSet") ? queryParams["popPageSizeSet"] : 200);
            String itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            String filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");
            String requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");
            String discount = Convert.ToString(queryParams.ContainsKey("discount") ? queryParams["discount"] : "");
            Boolean isCTMOpen = Convert.ToBoolean(queryParams.ContainsKey("isCTMOpen") ? queryParams["isCTMOpen"] : false);

            String itemcodeFreshno;
            itemcodeFreshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string pluItemNo = "";
            Boolean bFreshItem = false;
            Boolean bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            if (!String.IsNullOrEmpty(itemcodeFreshno)
                && itemNo.StartsWith(itemcodeFreshno))
            {
                // When the code starts with the configured fresh prefix, the parse fills the PLU
                // code, weighed flag, amount and quantity; from here on itemNo is the PLU code, so
                // matching and messages use it instead of the scanned barcode.
                FreshItemParse(itemcodeFreshno, itemNo.Trim(),
                    ref pluItemNo, ref bFreshItem, ref bFreshWgt,
                    ref decFreshAmt, ref decFreshQty);
                if (bFreshItem) itemNo = pluItemNo;
            }

            IQueryable<InnerItemInfo> queryableItems;
            // Only the presence of requirePlace picks the query; its value is not passed on.
            if (String.IsNullOrEmpty(requirePlace)) queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            else queryableItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);
            var onEnterExprs = CreateOnItemEnterWhereExpr(queryParams);
            if (onEnterExprs != null && onEnterExprs.Count > 0)
            {
                foreach (var expr in onEnterExprs)
                {
                    // Where stays on IQueryable, so every extra condition is applied in the
                    // database before the row cap below.
                    queryableItems = queryableItems.Where(expr);
                }
            }

            // ToList runs the query here; at most popPageSizeSet rows come back.
            var queryableItemsInfo = queryableItems.Take(popPageSizeSet).ToList();

            if (queryableItemsInfo.Count == 1 && !String.IsNullOrEmpty(filterItemNoType))
            {
                // Only a lone match is screened: rows whose combine_sta occurs in filterItemNoType
                // are dropped, and if that empties the list the item type is reported as
                // forbidden.
                queryableItemsInfo = queryableItemsInfo.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();

                if (queryableItemsInfo.Count == 0)
                {
                    String itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                    return 0;
                }
            }

            List<InnerItemInfo> cmdQueryableItems = null;
            Int32 itemCounts;
            // With isCTMOpen the overload that also takes stockNo does the validation.
            itemCounts = isCTMOpen ? ValidateItems(queryableItemsInfo, itemNo, stockNo, out cmdQueryableItems, ref msg) : ValidateItems(queryableItemsInfo, itemNo, out cmdQueryableItems, ref msg);
            if (itemCounts == 0)
            {
                return 0;
            }

            List<DistinctInnerItemInfo> cmdDistinctQueryableItems = DistinctQueryableItems(cmdQueryableItems);
            Int32 cmdDistinctQueryableItemsCounts = cmdDistinctQueryableItems.Count();

            ///1.1 当匹配出来多个商品时
            if (cmdDistinctQueryableItemsCounts != 1)
            {
                // Among several candidates, one whose item_no, item_subno or item_rem equals the
                // code exactly wins; with zero distinct rows Find yields null and the method
                // returns 0.
                var item = cmdDistinctQueryableItems.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (item == null)
                {
                    // In exact-match mode an ambiguous list counts as not found; otherwise the
                    // count lets the client show a picker.
                    if (isItemExactMatch) return 0;
                    return cmdDistinctQueryableItemsCounts;
                }
                else
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty, item);
                    return 1;
                    ///client中检查出是否找到，继续执行下面的业务
                }
            }
            ///1.2 当匹配出来一个商品时
            else
            {
                var firstItem = cmdDistinctQueryableItems.First();

                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty, firstItem);
                return 1;///client中检查出是否找到，继续执行下面的业务
            }
        }

        /// <summary>
        /// The incoming itemDTO is not read; it is replaced by the converted item.
        /// </summary>
        private DYItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, DYItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo item)
        {

            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);
            if (!String.IsNullOrEmpty(discount))
            {
                // The discount goes into num1 before conversion so the DTO carries it; a
                // non-numeric string makes Convert.ToDecimal throw.
                item.num1 = Convert.ToDecimal(discount);
            }
            itemDTO = Convert2ItemDTO(item);

            if (bFreshItem)
            {
                if (bFreshWgt)
                {
                    // Only weighed fresh items take the quantity from the barcode; other fresh
                    // items are left to FreshItem with the amount.
                    itemDTO.real_qty = decFreshQty;
                }
            }

            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            RefreshItemDTO(itemDTO);
            return itemDTO;
        }
    }
}
