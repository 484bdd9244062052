/*
 * Looks up stock items for an entered item code and turns a single match into a filled item DTO.
 * GetItems reads its options from the query dictionary, swaps a code carrying the configured
 * fresh-item prefix for the code FreshItemParse extracts, and queries items for the stock and
 * operator, narrowed by extra filter expressions and capped at the popup limit. After type
 * filtering, validation and de-duplication, a lone result or an exact code hit goes to getItemsEx,
 * which completes prices and names, applies the discount and fresh values, and converts it. It
 * returns 0 for rejection or no usable match, 1 when itemDTO is set, and otherwise the candidate
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService : BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, 
        CHItemDTO, BaseBarcodeQtyDTO,
        t_im_sheet_master,t_im_sheet_detail> 
    {
      
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams,
         string curOperId, string curBranchNo, out  CHItemDTO itemDTO, ref string msg)
        {
            // The out parameter is cleared first, so every path that returns something other than
            // 1 leaves it null.
            itemDTO = null;    
            // Missing keys fall back to defaults: exact match off, popup limit 200, and empty
            // strings for the code, type filter, place and discount.
            bool useExactMatch = Convert.ToBoolean(queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);//是否使用精确匹配
            int popTopN = Convert.ToInt32(queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);//弹出的商品笔数的最大数量,在设定的笔数以内可以弹出选择       
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : ""); //商品编号       
            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : ""); //过滤的商品类型值      
            var requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : ""); //重货区类型值   
            var discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : ""); //折扣
      
            string sFreshItemPrmHead = this.sysSetSrv.GetSystemValByVarId("pos_plu_freshno","22"); //生鲜码是否要处理 
            string sFreshPlu = "";  //生鲜码转换后实际指向POS_PLU.NO   
            //商品编码为生鲜码判断
            bool bFreshItem = false;             //是否生鲜商品
            bool bFreshWgt = false;              //生鲜按重量计算
            decimal decFreshAmt = 0;             //生鲜金额      
            decimal decFreshQty = 0;
            if (!string.IsNullOrEmpty(sFreshItemPrmHead))
            {
                // Only codes beginning with the prefix are parsed; when the parser reports a fresh
                // item, the search continues with the extracted code, and the weight flag and
                // amount are kept for the DTO.
                if (itemNo.StartsWith(sFreshItemPrmHead))
                {
                    //解析生鲜商品码
                    this.FreshItemParse(sFreshItemPrmHead, itemNo.Trim(),
                            ref sFreshPlu, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                    if (bFreshItem)
                        itemNo = sFreshPlu;

                }
            }

            IQueryable<InnerItemInfo> temp_query;
            // A non-empty requirePlace switches to the other query builder.
            if (string.IsNullOrEmpty(requirePlace))
                temp_query = GetLikeQueryableItems(stockNo, curOperId, itemNo, useExactMatch);
            else
                temp_query = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, useExactMatch);

            var whereExpr = CreateOnItemEnterWhereExpr(queryParams);
            if (whereExpr != null && whereExpr.Count > 0)
            {
                foreach (var expr in whereExpr)
                    temp_query = temp_query.Where(expr);
            }

            // Take runs before type filtering, validation and de-duplication, so the final count
            // can be below popTopN.
            var itemList = temp_query.Take(popTopN).ToList();

            //应业务需求，加逻辑：如果是样品，则样品退货时仍然可以退货
            if (itemList.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                // The type check applies only to a single hit; the item is dropped when its
                // combine_sta occurs within filterItemNoType, and the error message names the
                // blocked type.
                itemList = itemList.Where(p => !filterItemNoType.Contains(((DistinctInnerItemInfo)p).combine_sta)).ToList();
                if (itemList.Count == 0)
                {
                    var noTypeDesc = this.GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + noTypeDesc + "】,不允许" + noTypeDesc + "发生业务！";
                    return 0;
                }
            }

            List<InnerItemInfo> internalList = null;
            var validateOK = this.ValidateItems(itemList, itemNo, out internalList, ref msg);
            if (validateOK == 0) return 0;
            var resultList = this.DistinctQueryableItems(internalList);

            // Any count other than one, including zero, takes the match-search branch.
            var hitTopN = resultList.Count != 1;

            if (hitTopN)
            {
                // Among several candidates, one whose item_no, item_subno or item_rem equals the
                // entered code exactly is chosen.
                var item = resultList.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (item == null)
                {
                    // Without an exact hit, fuzzy mode returns the candidate count so the caller
                    // can offer a choice, while exact mode reports not found; an empty list
                    // returns 0 in both modes.
                    if (useExactMatch == false)
                        return resultList.Count;
                    else
                        return 0;
                }
                else
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, item);
                    return 1;
                }
            }
            else
            {
                var item = resultList.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, item);
                return 1;
            }
        }

        private CHItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, 
            string curOperId, string curBranchNo, CHItemDTO itemDTO, string discount, 
            bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            // The item is completed in place before conversion, so its price and name fields carry
            // into the DTO.
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);
            if (!string.IsNullOrEmpty(discount))
            {
                // A non-empty discount replaces num1; Convert.ToDecimal throws on text that is not
                // a number.
                item.num1 = Convert.ToDecimal(discount);
            }
            // The incoming itemDTO argument is ignored; the result comes from the converted item,
            // which then gets the fresh-item values and a final refresh.
            itemDTO = Convert2ItemDTO(item);
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            
            return itemDTO;
        }
     
    }
}
