/*
 * Resolves a scanned or typed item code into a line DTO for the distribution (return) sheet. Both
 * public methods follow the same path. A fresh-produce barcode is first cut down to its item
 * number. Then an item query is built, with the place-aware variant used when "requirePlace" is
 * given. The extra where expressions from the parameters are added to it, and a lone match whose
 * combine_sta appears in "filterItemNoType" is rejected. GetScanDetail turns one resolved item
 * into a full detail DTO, while GetItems returns either a candidate count or one item DTO built by
 * getItemsEx. Failures return 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 配送(单品)单(退货)(退货不可能移位)
    /// </summary>
    public partial class DCAppService : BaseBusinessAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, DCItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region 扫描商品

        /// <summary>
        /// 扫描商品
        /// 配送单(退货):(itemNo->itemNo(相同的进货编号))->(itemSubNo->itemSubNo(相同的进货编号))->(itemRemNo->itemRemNo(相同的进货编号))
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="count"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="detailDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, Object> dicQueryParams, string curOperId, string curBranchNo, out DCDetailDTO detailDTO, ref string msg)
        {
            // The out parameter must be assigned before any return; it stays null on every failure
            // path.
            detailDTO = null;

            #region 生鲜码解析

            // The fresh-code prefix comes from the pos_plu_freshno setting, with "22" as the
            // default; an empty setting turns fresh parsing off.
            var freshItemPreLength = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            var realItemNo = "";
            var isFreshItem = false;
            var isFreshWeightItem = false;
            var freshWeight = 0m;
            var freshPrice = 0m;
            // Only codes starting with the prefix are parsed, and itemNo is swapped for the parsed
            // number only when FreshItemParse reports a fresh item; otherwise the scanned code is
            // searched as typed.
            if (!string.IsNullOrEmpty(freshItemPreLength) && itemNo.StartsWith(freshItemPreLength))
            {
                this.FreshItemParse(freshItemPreLength, itemNo.Trim(), ref realItemNo, ref isFreshItem, ref isFreshWeightItem,
                    ref freshWeight, ref freshPrice);
                if (isFreshItem)
                {
                    itemNo = realItemNo;
                }
            }

            #endregion

            var itemNos = new List<string> { itemNo };
            // Any non-empty requirePlace value switches the search to the place-aware query below.
            var requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");//要指定库位
            //查询
            var discArr = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");//折扣比例
            //过滤掉不允许发生业务的商品
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "");

            IQueryable<InnerItemInfo> queryableItems;
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetInQueryableItems(stockNo, curOperId, itemNos);
            }
            else
            {
                queryableItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);
            }
            // Each expression is added as its own Where, so they combine as AND; nothing runs
            // against the database until ToList.
            var wheres = CreateScanWhereExpr(dicQueryParams);
            if (wheres != null && wheres.Count > 0)
            {
                foreach (var p in wheres)
                {
                    queryableItems = queryableItems.Where(p);
                }
            }
            var exacInnerItemInfos = queryableItems.ToList();

            //过滤掉不允许发生业务的商品(最外那层的过滤不一定能挡住，因为可能匹配到商品档案中包含的其他的商品编号导再导致匹配出多条记录)
            if (exacInnerItemInfos.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                // The filter is a substring test on the filter string, so a filter of "12"
                // excludes combine_sta values "1", "2" and "12". It only runs when exactly one row
                // matched; several rows go to ValidateItems unfiltered.
                exacInnerItemInfos = exacInnerItemInfos.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                if (exacInnerItemInfos.Count == 0)
                {
                    var desc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + desc + "】,不允许" + desc + "发生业务！";
                    return 0;
                }
            }


            List<InnerItemInfo> items;
            //校验商品
            var validateItemsResult = ValidateItems(exacInnerItemInfos, itemNo, out items, ref msg);
            // ValidateItems decides whether the candidates are usable and outputs the list used
            // from here on; 0 ends the scan.
            if (validateItemsResult == 0)
            {
                return 0;
            }

            //明细信息
            var specialItem = GetFirstItem(itemNo, items);
            // GetFirstItem chooses the row for itemNo from the validated list; a null result falls
            // through to the "does not exist" message.
            if (specialItem != null)
            {
                //整合商品信息
                CompletePriceInfo(specialItem, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(specialItem);
                if (!string.IsNullOrEmpty(discArr))
                {
                    // The discount is set after CompletePriceInfo, so this value is what reaches
                    // the DTO. Convert.ToDecimal throws on text that is not a number.
                    specialItem.num1 = Convert.ToDecimal(discArr);
                }
                //转换数据
                detailDTO = Convert2TDetailDTO(specialItem);
                //设置实际数量
                detailDTO.real_qty = count;

                //处理生鲜码信息
                FreshDeatil(detailDTO, isFreshItem, freshWeight, isFreshWeightItem);

                //刷新积分信息
                RefreshScanDetailDTO(detailDTO);

                // The returned DTO carries the caller's count as real_qty, which may be null, plus
                // any fresh weight applied by FreshDeatil.
                return 1;
            }
            msg = string.Format("商品【{0}】不存在！", itemNo);
            return 0;
        }

        /// <summary>
        /// 查询入库数据
        /// 配送单(退货):(itemNo->itemNo(相同的进货编号))->(itemSubNo->itemSubNo(相同的进货编号))->(itemRemNo->itemRemNo(相同的进货编号))
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out DCItemDTO itemDTO, ref string msg)
        {
            // Assigned up front because several paths return without building an item.
            itemDTO = null;

            #region 必要参数解析
            // Defaults are used when a key is absent: fuzzy matching and at most 200 rows.
            var isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;//是否收货商品精确匹配
            var popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;//查询条数
            // A missing itemNo becomes an empty string, which never starts with a non-empty
            // prefix, so fresh parsing is skipped.
            var itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            //过滤掉不允许发生业务的商品
            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");

            #region 折扣信息
            var discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");

            #endregion

            #region 生鲜码解析

            var freshItemPreLength = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            var realItemNo = "";
            var isFreshItem = false;
            var isFreshWeightItem = false;
            var freshWeight = 0m;
            var freshPrice = 0m;
            if (!string.IsNullOrEmpty(freshItemPreLength) && itemNo.StartsWith(freshItemPreLength))
            {
                this.FreshItemParse(freshItemPreLength, itemNo.Trim(), ref realItemNo, ref isFreshItem, ref isFreshWeightItem,
                    ref freshWeight, ref freshPrice);
                if (isFreshItem)
                {
                    itemNo = realItemNo;
                }
            }

            #endregion

            #endregion


            #region 查询操作
            IQueryable<InnerItemInfo> queryableItems;

            //查询
            var requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");//要指定库位

            // The place-aware variant adds place conditions in SQL, because ordering and Take have
            // to be handled per database.
            if (string.IsNullOrEmpty(requirePlace))
            {
                // With isItemExactMatch false this is a partial match, so several items can come
                // back for one code.
                queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            }
            else
            {
                //需要库位则还要加上库位的查询条件(在SQL级不同数据库对于传入条件要做区分处理:Order By 和　Take 操作需要)
                queryableItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);
            }
            var where = CreateOnItemEnterWhereExpr(queryParams);
            if (where != null && where.Count > 0)
            {
                foreach (var p in where)
                {
                    queryableItems = queryableItems.Where(p);
                }
            }
            // Take caps the candidate list, for example at 200 rows with the default, before
            // filtering and validation.
            var exacInnerItemInfos = queryableItems.Take(popPageSizeSet).ToList();

            //过滤掉不允许发生业务的商品
            if (exacInnerItemInfos.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                exacInnerItemInfos = exacInnerItemInfos.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                if (exacInnerItemInfos.Count == 0)
                {
                    var desc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + desc + "】,不允许" + desc + "发生业务！";
                    return 0;
                }
            }

            List<InnerItemInfo> items;
            //校验商品
            var validateItemsResult = ValidateItems(exacInnerItemInfos, itemNo, out items, ref msg);
            if (validateItemsResult == 0)
            {
                return 0;
            }

            // Duplicate rows for the same item are merged so the count below reflects distinct
            // items.
            var distinctItems = DistinctQueryableItems(items);

            // With zero or several distinct items, an item whose item_no, item_subno or item_rem
            // equals the code exactly is still taken directly, found in list order.
            if (distinctItems.Count() != 1)
            {
                var exacDistictInnerItemInfo = distinctItems.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (exacDistictInnerItemInfo == null)
                {
                    // Without an exact hit, fuzzy mode returns the candidate count with itemDTO
                    // null; for example, five partial matches return 5. Exact mode returns 0
                    // without setting msg.
                    return !isItemExactMatch ? distinctItems.Count : 0;
                }

                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, discount, isFreshItem,
                    isFreshWeightItem, freshWeight, exacDistictInnerItemInfo);

                return 1;
            }
            else
            {
                // A single distinct item is used even if it matched the code only partially.
                var specialItem = distinctItems.First();

                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, discount, isFreshItem,
                    isFreshWeightItem, freshWeight, specialItem);

                return 1;
            }
            #endregion
        }

        #endregion






    }
}
