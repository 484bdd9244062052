/*
 * Looks up goods for a stock-in sheet from a code the user typed, returning 0 for none, 1 with a
 * filled item DTO for a single match, or the number of candidates for a pick list. GetItems reads
 * its options from queryParams and unpacks fresh-goods barcodes that start with a configured
 * prefix. It then builds and filters the item query, caps and validates the rows, and removes
 * duplicates. Only when one item is settled does getItemsEx complete its price, code and fresh
 * amount data.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进货单服务
    /// </summary>
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region<查询>

        #region GetItems 录入时根据商品编码查询商品（手机商品用）
        /// <summary>
        /// 录入时根据商品编码查询商品（手机商品用）
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns>0：没有查到商品；1：精确匹配查到商品；2：模糊匹配查到商品明细</returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out IOItemDTO itemDTO, ref string msg)
        {
            // The out value must be set on every path, so it starts as null and stays null on
            // every 0 or multi-match return.
            itemDTO = null;
            // Missing flags fall back to defaults: fuzzy matching, and a pop-up page size of 200.
            bool bIsItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            //弹出商品列表的每页记录数。当录入条码后，没有匹配商品，会弹出商品列表；222商品商品的数量有可能很大，此时将会出现内存异常
            int iPopPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            //queryParams包括itemNo,requirePlace：
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // The filter type is a string of combine_sta codes that a single match must not carry.
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";//过滤类型
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            //商品编码中包含生鲜商品，则要特殊对待。【商品编码】是分割开的
            string freshHeader = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");//22开头
            string ftItemNo = "";   //商品编码
            bool fresh = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;

            //判断商品编码开头是否有freshHeader，以便对生鲜商品进行解析
            if (!string.IsNullOrEmpty(freshHeader) && itemNo.StartsWith(freshHeader))
            { //这里实际确定不了是否是生鲜
                // The parser decides whether the code really is a fresh-goods code and outputs the
                // bare item code, weight flag, amount and quantity. Only when fresh is set does
                // itemNo switch to the bare code.
                FreshItemParse(freshHeader, itemNo.Trim(), ref ftItemNo, ref fresh, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                //是生鲜则itemNo取出校验码和商品编码：
                if (fresh) itemNo = ftItemNo;
            }
            // A non-empty requirePlace selects the query variant that also searches by item name
            // and place.
            var queryable = string.IsNullOrEmpty(requirePlace) ?
                GetLikeQueryableItems(stockNo, curOperId, itemNo, bIsItemExactMatch) : GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, bIsItemExactMatch);
            // Extra conditions built from the same parameters are chained onto the query, so they
            // combine as AND.
            var wheres = CreateOnItemEnterWhereExpr(queryParams);
            if (wheres != null && wheres.Count > 0)
            {
                foreach (var where in wheres)
                {
                    queryable = queryable.Where(where);
                }
            }
            // Take runs before ToList, so at most iPopPageSizeSet rows are loaded, which protects
            // memory when the code matches many goods.
            var queryItems = queryable.Take(iPopPageSizeSet).ToList();
            //如果商品编码录入的是条码，条码只会对应一个商品，不需要弹商品选择框；如果是其他方式如商品名录入则会弹出商品选择界面。
            if (queryItems.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                //有指定类型，重新过滤下（如：有本部调进货单时不可以做联采）
                queryItems = queryItems.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                // The check uses string Contains, so for filter "12" an item whose combine_sta is
                // "1" or "2" is rejected.
                if (queryItems.Count == 0)
                {
                    //过滤后查不到商品，报错
                    string type = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + type + "】,不允许" + type + "发生业务！";
                    return 0;
                }
            }
            List<InnerItemInfo> searchedItems = null;
            // A result of 0 ends the lookup; msg keeps whatever the validator wrote.
            int valid = ValidateItems(queryItems, itemNo, out searchedItems, ref msg);
            if (valid == 0)
            {
                return 0;
            }

            // Duplicate rows, such as one item reached through several barcodes, are merged before
            // counting.
            var distinctQueryItems = DistinctQueryableItems(searchedItems);
            var itemQueryCount = distinctQueryItems.Count();

            //搜索到多个商品时，判断条码是否是数据库条码，如果是就返回此数据库条码对应的商品数据
            if (itemQueryCount != 1)
            {

                // With several candidates, an exact hit on item code, sub code or item_rem still
                // picks a single item.
                var itemData = distinctQueryItems.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (itemData == null)
                {

                    // In fuzzy mode the count goes back so the caller shows a selection list.
                    // Exact mode treats ambiguity as not found.
                    if (bIsItemExactMatch == false)
                        return itemQueryCount;//搜索到多个商品，返回商品列表
                    return 0;
                }
                else
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, fresh, bFreshWgt, decFreshAmt, itemData);
                    return 1;
                }
            }
            else
            {
                //只搜索到一个商品
                var firstItem = distinctQueryItems.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, fresh, bFreshWgt, decFreshAmt, firstItem);
                return 1;
            }
        }
        /// <summary>
        /// Completes prices and codes on the chosen item, converts it, then applies fresh weight or
        /// amount and refreshes derived fields.
        /// </summary>
        private IOItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo, IOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);
            itemDTO = Convert2ItemDTO(item);
            //进货单无折扣信息
            if (!string.IsNullOrEmpty(discount))
            {
                // Convert.ToDecimal throws on text that is not a number.
                item.num1 = Convert.ToDecimal(discount);
            }
            // The fresh data is applied after conversion, so it overrides the converted values for
            // weighed or priced fresh codes.
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        #endregion

        #endregion

        #region<保存>

        #endregion

    }
}
