/*
 * Resolves an entered or scanned item code into one purchasable item for a stock location and
 * reports how many candidates matched. The code and two options are read from queryParams. A code
 * starting with the fresh-PLU prefix is first parsed into the real item number plus quantity and
 * amount values. When the isItemExactMatch setting is "1", an exact-match pass runs first; if
 * ValidateItems rejects its result, a fuzzy pass follows with identical filtering and supplier
 * checks. A single surviving item gets its prices completed and is turned into itemDTO; otherwise
 * the distinct count is returned with itemDTO left null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> : BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {

        /// <summary>
        /// Returns QueryReturnCode.NoData with msg set, QueryReturnCode.SuccessSingle with itemDTO
        /// filled, or the number of distinct candidate items when that number is not one.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out TItemDTO itemDTO, ref string msg)
        {
            // A missing key, or a key whose value is null, yields an empty string, so the checks
            // below treat it as absent.
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");
            string requirePlaceStr = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");

            // itemDTO stays null on every return path except the single-item success.
            itemDTO = null;
            List<InnerItemInfo> outputItems = null;

            #region 检测是否生鲜商品，如果是，取出编码及重量信息
            // The prefix comes from the system setting "pos_plu_freshno", falling back to "22"
            // when the setting is not configured.
            var freshPluPrefix = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");

            bool isfreshItem = false;
            string freshItemNo = "";
            bool isNeedPrice = false;
            decimal realQty = 0;
            decimal realAmount = 0;
            // An empty prefix turns fresh parsing off. The prefix test uses the untrimmed code,
            // while FreshItemParse receives the trimmed one.
            if (!string.IsNullOrEmpty(freshPluPrefix) && itemNo.StartsWith(freshPluPrefix))
            {
                FreshItemParse(freshPluPrefix, itemNo.Trim(), ref freshItemNo, ref isfreshItem, ref isNeedPrice, ref realQty,
                    ref realAmount);
                if (isfreshItem)
                {
                    // The code is replaced only when the parser confirms a fresh item. realQty,
                    // realAmount and isNeedPrice are kept for the DTO adjustments after a single
                    // match.
                    itemNo = freshItemNo;//获取真实商品编码
                }
            }
            #endregion
            #region 门店信息
            // Stored in a field and re-read on every call, so a change to the setting takes effect
            // on the next lookup.
            _isItemExactMatch = _sysSrv.GetSystemValByVarId("isItemExactMatch", "0").Equals("1");
           
            bool isSaleSupply = false;

            // Finds the branch of the current operator. It is null when the operator has no joined
            // branch row, and then the self-operated filter is skipped.
            var branch = (from op in Repository.t_sys_operator
                          join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                          where op.oper_id == curOperId
                          select new { branch_header = br.branch_header, trade_type = br.trade_type }).FirstOrDefault();
            #endregion

            IQueryable<InnerItemInfo> query;
            // Exact pass: if ValidateItems returns 0 here, control drops through to the fuzzy pass
            // below instead of returning.
            if (_isItemExactMatch)
            {
                // A non-empty requirePlace selects the query variant that also takes item name and
                // place into account.
                if (string.IsNullOrEmpty(requirePlaceStr))
                {
                    query = GetLikeQueryableItems(stockNo, curOperId, itemNo, _isItemExactMatch);
                }
                else
                {
                    query = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, _isItemExactMatch);
                }

                if (branch != null)
                {
                    // A branch counts as self-operated when trade_type is "1" or branch_header is
                    // neither "0000" nor empty. Setting isSaleSupply also skips the main-supplier
                    // check later on.
                    if (branch.trade_type == "1" || (branch.branch_header != "0000" && branch.branch_header != ""))
                    {
                        //是自营门店
                        isSaleSupply = true;
                        // Branches with trade_type "1" use their own item list via curBranchNo;
                        // other self-operated branches use the list of their header branch.
                        var biz = new { branchNo = (branch.trade_type == "1" ? curBranchNo : branch.branch_header) };
                        // Only rows with status "1" are kept. The list is loaded into memory so
                        // Contains on it can become an IN filter in the item query.
                        var supItemLst = (from its in Repository.t_bd_item_self where its.branch_no == biz.branchNo && its.status == "1" select its.item_no).ToList();
                        query = query.Where(i => supItemLst.Contains(i.item_no));
                    }
                }

                // Extra filters come from the extension point; each one is ANDed in through a
                // further Where, and a null or empty list leaves the query unchanged.
                List<Expression<Func<InnerItemInfo, bool>>> exactExprInExtendedPoint = CreateOnItemEnterWhereExpr(queryParams);

                if (exactExprInExtendedPoint != null && exactExprInExtendedPoint.Count > 0)
                {
                    foreach (var exprInExtp in exactExprInExtendedPoint)
                    {
                        query = query.Where(exprInExtp);
                    }
                }

                // The query runs only here, after all filters have been added.
                List<InnerItemInfo> queryableItems = query.ToList();

                // With exactly one row, that row is checked against the chosen supplier and the
                // item-number type. Any other count, zero included, is checked through
                // ValidItemSup instead.
                if (queryableItems.Count == 1)//只有1条数据，那么要进行主供应商检测
                {
                    // The row is kept only if one of its three supplier columns equals supplyNo. A
                    // missing supplyNo is compared as an empty string.
                    if (_poSetSrv.UseMainSupply() && !isSaleSupply)//判断当前设置是否采购走 主供应商与门店重数据通道
                    {
                        var biz = new { supplyNo = (queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "") };
                        //主供应商过滤
                        queryableItems = queryableItems.Where(q => q.supply_no1 == biz.supplyNo || q.supply_no2 == biz.supplyNo || q.supply_no3 == biz.supplyNo).ToList();
                        if (queryableItems.Count == 0)
                        {
                            msg = "该商品【" + itemNo + "】的主供应商与当前选择的供应商不符！";
                            return QueryReturnCode.NoData;
                        }
                    }

                    // The row's item_no_type must equal the requested type, and the rejection
                    // message names that type by its description.
                    if (!string.IsNullOrEmpty(filterItemNoType))
                    {
                        queryableItems = queryableItems.Where(q => q.item_no_type == filterItemNoType).ToList();

                        if (queryableItems.Count == 0)
                        {
                            var filterItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);

                            msg = "该商品【" + itemNo + "】属于【" + filterItemNoTypeDesc + "】,不允许" + filterItemNoTypeDesc +
                                  "发生业务！";
                            return QueryReturnCode.NoData;
                        }
                    }
                }
                else
                {
                    //对多条以上，无法卡检，则无视是所选供应商相关联多条，而当前供应商还需要通过商品，所以收货时不能通过商品表的供应商关联验证。
                    //则然后卡具体商品
                    if (ValidItemSup(itemNo, curOperId, queryParams, ref msg) == 0)
                    {
                        return QueryReturnCode.NoData;//错误，则不做更改，保持原有消息内容。
                    }
                }

                // A non-zero code means the pass produced usable items in outputItems.
                int exactCode = ValidateItems(queryableItems, itemNo, out outputItems, ref msg);

                if (exactCode != 0)
                {
                    // Duplicates are collapsed first, so only the count of distinct items decides
                    // between a single result and a list.
                    var exactItems = DistinctQueryableItems(outputItems);

                    if (exactItems.Count == 1)
                    {
                        var item = exactItems.First();
                        // Prices are completed on the entity before conversion, so the DTO carries
                        // them.
                        CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
                        itemDTO = Convert2ItemDTO(item);

                        //生鲜条码特殊卡检
                        if (isfreshItem)
                        {
                            if (isNeedPrice)
                            {
                                // For fresh codes that need a price, the amount parsed from the
                                // code is written into real_qty before FreshItem applies its own
                                // quantity handling.
                                itemDTO.real_qty = realAmount;
                            }
                        }

                        FreshItem(itemDTO, isfreshItem, realQty, isNeedPrice);

                        // Runs last, after the fresh-item adjustments, so it sees the final DTO
                        // values.
                        RefreshItemDTO(itemDTO);

                        return QueryReturnCode.SuccessSingle;
                    }
                    // Two or more distinct items return their count with itemDTO still null,
                    // leaving the choice to the caller.
                    return exactItems.Count;
                }
            }

            // Fuzzy pass, reached when exact matching is off or the exact pass produced nothing
            // valid; false is passed as the match flag.
            if (string.IsNullOrEmpty(requirePlaceStr))
            {
                query = GetLikeQueryableItems(stockNo, curOperId, itemNo, false);
            }
            else
            {
                query = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, false);
            }

                // Applies the same self-operated branch restriction to the new query and sets
                // isSaleSupply again.
                if (branch != null)
                {
                    if (branch.trade_type == "1" || (branch.branch_header != "0000" && branch.branch_header != ""))
                    {
                        //是自营门店
                        isSaleSupply = true;
                        var biz = new { branchNo = (branch.trade_type == "1" ? curBranchNo : branch.branch_header) };
                        var supItemLst = (from its in Repository.t_bd_item_self where its.branch_no == biz.branchNo && its.status == "1" select its.item_no).ToList();
                        query = query.Where(i => supItemLst.Contains(i.item_no));
                    }
                }
                //扩展接口获取附加查询表达式（是外部的附加过滤条件）
                List<Expression<Func<InnerItemInfo, bool>>> ExprInExtendedPoint = CreateOnItemEnterWhereExpr(queryParams);

                if (ExprInExtendedPoint != null && ExprInExtendedPoint.Count > 0)
                {
                    foreach (var exprInExtp in ExprInExtendedPoint)
                    {
                        query = query.Where(exprInExtp);
                    }
                }

                // Runs the fuzzy query with all filters applied.
                List<InnerItemInfo> queryableItemsFuzzy = query.ToList();

                // Applies the same single-row supplier and item-number-type checks as the exact
                // pass.
                if (queryableItemsFuzzy.Count == 1)//只有1条数据，那么要进行主供应商检测
                {
                    if (_poSetSrv.UseMainSupply() && !isSaleSupply)//判断当前设置是否采购走 主供应商与门店通道
                    {
                        var biz = new { supplyNo = (queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "") };
                        //主供应商过滤
                        queryableItemsFuzzy = queryableItemsFuzzy.Where(q => q.supply_no1 == biz.supplyNo || q.supply_no2 == biz.supplyNo || q.supply_no3 == biz.supplyNo).ToList();
                        if (queryableItemsFuzzy.Count == 0)
                        {
                            msg = "该商品【" + itemNo + "】的主供应商与当前选择的供应商不符！";
                            return QueryReturnCode.NoData;
                        }
                    }

                    if (!string.IsNullOrEmpty(filterItemNoType))
                    {
                        queryableItemsFuzzy = queryableItemsFuzzy.Where(q => q.item_no_type == filterItemNoType).ToList();

                        if (queryableItemsFuzzy.Count == 0)
                        {
                            var filterItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);

                            msg = "该商品【" + itemNo + "】属于【" + filterItemNoTypeDesc + "】,不允许" + filterItemNoTypeDesc +
                                  "发生业务！";
                            return QueryReturnCode.NoData;
                        }
                    }
                }
                else
                {
                    //对多条以上，无法卡检，则无视是所选供应商相关联多条，而当前供应商还需要通过商品，所以收货时不能通过商品表的供应商关联验证。
                    //则然后卡具体商品
                    if (ValidItemSup(itemNo, curOperId, queryParams, ref msg) == 0)
                    {
                        return QueryReturnCode.NoData;//错误，则不做更改，保持原有消息内容。
                    }
                }


                int code = ValidateItems(queryableItemsFuzzy, itemNo, out outputItems, ref msg);

                // Unlike the exact pass, there is no further fallback, so a rejected result ends
                // the lookup.
                if (code == 0) return QueryReturnCode.NoData;

                // Counts distinct items so that duplicate rows for one item still count as a
                // single match.
                var countQueryableItems = DistinctQueryableItems(outputItems);

                if (countQueryableItems.Count == 1)
                {
                    var item = countQueryableItems.First();
                    CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
                    itemDTO = Convert2ItemDTO(item);

                    //生鲜条码特殊卡检
                    if (isfreshItem)
                    {
                        if (isNeedPrice)
                        {
                            itemDTO.real_qty = realAmount;
                        }
                    }
                    
                    FreshItem(itemDTO, isfreshItem, realQty, isNeedPrice);

                    RefreshItemDTO(itemDTO);

                    return QueryReturnCode.SuccessSingle;
                }
                // Returns the number of distinct candidates, including 0, with itemDTO left null.
                return countQueryableItems.Count;
        }

    }
}
