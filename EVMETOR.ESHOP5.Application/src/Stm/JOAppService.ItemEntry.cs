/*
 * Resolves a scanned or typed item code into either one sheet detail or an item DTO for this JO
 * sheet service. Both methods follow the same steps. First, a code that begins with the fresh-PLU
 * lead code (system setting pos_plu_freshno, default "22") is parsed and replaced by the fresh
 * item number. Next, a query is chosen by whether requirePlace is present, and extra Where filters
 * from the parameter dictionary are added to it. A lone match whose combine_sta is listed in
 * filterItemNoType is then rejected, and the rows are passed through ValidateItems. GetScanDetail
 * enriches the first valid match into a detail, while GetItems caps and deduplicates the matches
 * and either builds one DTO or reports the candidate count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 扫描商品时获取明细(含商品信息转为明细的转换函数)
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
        public override int GetScanDetail(string stockNo,
                                         string itemNo,
                                         decimal? count,
                                         Dictionary<string, object> dicQueryParams,
                                         string curOperId,
                                         string curBranchNo,
                                         out JODetailDTO detailDTO,
                                         ref string msg)
        {
            // Cleared first so that every early return of 0 leaves the out value null.
            detailDTO = null;
            //【pos_plu_freshno--小票名称8---长度：2--默认值：22--参数描述：生鲜PLU码引导码】 
            var plu_freshnoGuiderCode = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string freshno = "";
            bool isFreshItem = false;
            bool isByWeight = false;
            decimal weight = 0;
            decimal price = 0;
            // An empty lead-code setting turns fresh parsing off. The prefix test uses the
            // untrimmed code, but FreshItemParse receives the trimmed one.
            if (!string.IsNullOrEmpty(plu_freshnoGuiderCode) && itemNo.StartsWith(plu_freshnoGuiderCode))
            {
                FreshItemParse(plu_freshnoGuiderCode, itemNo.Trim(), ref freshno, ref isFreshItem, ref isByWeight, ref weight, ref price);
                if (isFreshItem)
                {
                    // If the code was recognised as fresh, all later lookups and messages use the
                    // parsed item number instead of the full barcode; otherwise the original code
                    // stays.
                    itemNo = freshno;
                }
            }

            // Wrapped in a list because the exact-match queries take a collection of codes.
            List<string> itemNos = new List<string> { itemNo };
            //上架地点
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            //折扣
            string discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";
            //是否需要过滤特价商品、秤重商品等
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            IQueryable<InnerItemInfo> queryableItems;

            // Only the presence of requirePlace matters here; its value is not passed to either
            // query builder.
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetInQueryableItems(stockNo, curOperId, itemNos);
            }
            else
            {
                queryableItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);
            }
            
           
            //获取自定义筛选条件
            var whereExprs = CreateScanWhereExpr(dicQueryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    // Each expression is ANDed onto the query, and nothing runs until ToList
                    // below.
                    queryableItems = queryableItems.Where(whereExpr);
                }
            }

            List<InnerItemInfo> itemExacts = queryableItems.ToList();
            // The type filter runs in memory and only when exactly one row came back; several rows
            // pass through unfiltered. It tests substring containment, so filterItemNoType "12"
            // rejects combine_sta "1", "2" and "12".
            if (itemExacts.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                itemExacts = itemExacts
                    .Where(p => !filterItemNoType.Contains(p.combine_sta))
                    .ToList();         
                if (itemExacts.Count == 0)
                {
                    string stepName = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + stepName + "】,不允许" + stepName +"发生业务！";      
                    return 0;
                }
            }
            List<InnerItemInfo> tempQueryableItems;
            // ValidateItems supplies both the usable count and the filtered rows. A count of 0
            // returns immediately, leaving msg as that call set it.
            int itemNoCount = ValidateItems(itemExacts, itemNo,out tempQueryableItems,ref msg);
            if (itemNoCount==0)//如果获取数量超过一条,则判定数据无效
            {
                return 0;
            }
            // A null result from GetFirstItem falls through to the "does not exist" message below.
            InnerItemInfo queryableItem = GetFirstItem(itemNo, tempQueryableItems);
            if (queryableItem != null)
            {
                //补充金额规则中的价格
                CompletePriceInfo(queryableItem, stockNo, dicQueryParams, curOperId, curBranchNo);

                //补充商品名称
                CompleteProCodeName(queryableItem);

                // Set after CompletePriceInfo, so the passed discount is what the conversion sees
                // in num1. A non-numeric discount string makes Convert.ToDecimal throw.
                if(!string.IsNullOrEmpty(discount))
                    queryableItem.num1 = Convert.ToDecimal(discount);
                detailDTO = Convert2TDetailDTO(queryableItem);
                // The caller's count, which may be null, is stored before FreshDeatil and
                // RefreshScanDetailDTO, so those steps see the scanned quantity.
                detailDTO.real_qty = count;
                //加载特殊商品字段
                FreshDeatil(detailDTO, isFreshItem, weight, isByWeight);
                //刷新显示信息
                RefreshScanDetailDTO(detailDTO);
                // 1 means exactly one detail was built and returned through detailDTO.
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }

        /// <summary>
        /// 获取商品(实体商品转换为明细DTO的转换函数)
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override int GetItems(string stockNo,
                                     Dictionary<string, object> queryParams,
                                     string curOperId,
                                     string curBranchNo,
                                     out JOItemDTO itemDTO,
                                     ref string msg)
        {
            // Null on every path that does not build a DTO, including a return of a candidate
            // count.
            itemDTO = null;
            //isItemExactMatch如果为true，表示jo弹出界面支持仅输入autoid查询，akeypad中autoid非空（查询商品autoid或改价时候根据商品autoid查询）
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // Defaults to 200 rows when the caller does not give a popup page size.
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            //商品编号
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            //是否需要过滤特价商品、秤重商品等
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            //上架地点
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            //折扣
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            //鲜食码识别处理
            //【pos_plu_freshno--小票名称8---长度：2--默认值：22--参数描述：生鲜PLU码引导码】 
            var plu_freshnoGuiderCode = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string freshno="";
            bool isFreshItem = false;
            bool isByWeight = false;
            decimal weight = 0;
            decimal price = 0;
            // If the itemNo key is missing, the code is "" and cannot start with a non-empty lead
            // code, so parsing is skipped.
            if (!string.IsNullOrEmpty(plu_freshnoGuiderCode) && itemNo.StartsWith(plu_freshnoGuiderCode))
            { 
                FreshItemParse(plu_freshnoGuiderCode, itemNo.Trim(), ref freshno, ref isFreshItem, ref isByWeight, ref weight, ref price); 
                if (isFreshItem)
                {
                    itemNo = freshno; 
                }
            } 

            IQueryable<InnerItemInfo> queryableItems;
            if (string.IsNullOrEmpty(requirePlace))
            {
                // The exact-match flag is forwarded so the query builder can narrow its matching
                // itself.
                queryableItems = GetLikeQueryableItems(stockNo,
                                                       curOperId,
                                                       itemNo,
                                                       isItemExactMatch);
            }
            else
            {
                queryableItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo,
                                                                                isItemExactMatch);
            }
            //获取自定义筛选条件
            var whereExprs = CreateOnItemEnterWhereExpr(queryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    queryableItems = queryableItems.Where(whereExpr);
                }
            }
            // Take is applied to the deferred query before ToList, so at most popPageSizeSet rows
            // are fetched.
            List<InnerItemInfo> itemExacts = queryableItems.Take(popPageSizeSet).ToList();
            if (itemExacts.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                itemExacts = itemExacts
                    .Where(p => !filterItemNoType.Contains(p.combine_sta))
                    .ToList();
                if (itemExacts.Count == 0)
                {
                    string stepName = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + stepName + "】,不允许" + stepName + "发生业务！";
                    return 0;
                }
            }
            List<InnerItemInfo> tempQueryableItems;
            int itemNoCount = ValidateItems(itemExacts, itemNo, out tempQueryableItems, ref msg);

            // Any zero from ValidateItems ends the call here, with msg left as it set it.
            if (itemNoCount == 0)//如果获取数量超过一条,则判定数据无效
            {
                return 0;
            }

            // Counting happens after deduplication, so several rows for one item count as one
            // candidate.
            List<DistinctInnerItemInfo> distinctItems = DistinctQueryableItems(tempQueryableItems);
            int itemCount = distinctItems.Count();
            // With several candidates, an exact equality on item_no, item_subno or item_rem still
            // selects one. For example, typing "1001" picks that item among "1001" and "10012".
            if (itemCount != 1)
            {
                //判断是否为精确查询
                DistinctInnerItemInfo item = distinctItems.Find(c => c.item_no == itemNo ||
                                                c.item_subno == itemNo ||
                                                c.item_rem == itemNo);
                if (item == null)
                {
                    // Exact mode reports failure. Fuzzy mode returns the candidate count with
                    // itemDTO left null, so the caller can show a list.
                    return isItemExactMatch ? 0 : itemCount;
                }
                else
                {
                    // An exact hit among several candidates is built like a single result and
                    // counts as 1.
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, isFreshItem, isByWeight, weight, item);
                    return 1;
                }
            }
            else
            {
                //单条商品信息, 包含金额规则查询
                DistinctInnerItemInfo intel = distinctItems.First();
                // With a single distinct item, the DTO is built whether or not the code matched
                // exactly.
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, isFreshItem, isByWeight, weight, intel);
                // itemCount is 1 in this branch, so both arms of the conditional return 1.
                return isItemExactMatch ? 1 : itemCount;
            }
        }
    }
}
