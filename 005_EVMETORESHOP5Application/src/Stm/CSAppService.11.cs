using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分业务AppService
    /// </summary>
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// Returns 1 with itemDTO set when one item is chosen. Returns 0 when validation fails, or
        /// when an exact search finds no single code match. Otherwise it returns the distinct match
        /// count and itemDTO stays null.
        /// </summary>
        public int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out CSItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;

            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool((dynamic)queryParams["isItemExactMatch"]) : false;
            int popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt((dynamic)queryParams["popPageSizeSet"]) : 200;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString((dynamic)queryParams["itemNo"]) : "";

            var queryableItemSource = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);

            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> itemOnEnterWhereExprs = CreateOnItemEnterWhereExpr(queryParams);
            if (itemOnEnterWhereExprs != null && itemOnEnterWhereExprs.Count > 0)
            {
                foreach (var expr in itemOnEnterWhereExprs)
                {
                    // Each extra filter is ANDed onto the code match.
                    queryableItemSource = queryableItemSource.Where(expr);
                }
            }

            // The cap applies before validation and de-duplication, so the reported count never
            // exceeds popPageSize (default 200).
            var items = queryableItemSource.Take(popPageSize).ToList();

            List<InnerItemInfo> validItems;
            int validResult = ValidateItems(items, itemNo, out validItems, ref msg);
            if (validResult == 0) return 0;

            var distinctItems = DistinctQueryableItems(validItems);

            var distinctItemCount = distinctItems.Count();
            if (distinctItemCount != 1)
            {
                // With several or no distinct items, pick one whose item_no, item_subno or
                // item_rem equals the untrimmed itemNo. Barcode, supplier code and name matches
                // are not used here.
                var matchItemNoItem = distinctItems.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                // A fuzzy search reports the count so the caller can offer a list.
                if (matchItemNoItem == null) return isItemExactMatch ? 0 : distinctItemCount;

                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, matchItemNoItem);
                return 1;
            }
            else
            {
                var item = distinctItems.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, item);
                return 1;
            }
        }

        private CSItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo, CSItemDTO itemDTO, DistinctInnerItemInfo item)
        {
            // Price details are filled in before conversion so the DTO carries them.
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);

            itemDTO = Convert2ItemDTO(item);
            return itemDTO;
        }

        /// <summary>
        /// 模糊匹配条件
        /// exactMatch: 编码扫描枪直接进入 - 精确匹配
        /// </summary>
        private IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            var queryableItemSource = this.GetAllQueryableItems(stockNo, curOperId);

            var queryText =
                !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim())
                    ? itemNo.Trim()
                    : "";
            // A blank or whitespace code adds no code filter, so every item in the stock location
            // is returned up to the cap.
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim())) return queryableItemSource;

            if (exactMatch)
            {
                // Columns are trimmed so padded stored values still equal the trimmed query text.
                queryableItemSource = queryableItemSource.Where(i =>
                            i.item_no.Trim() == queryText || i.item_subno.Trim() == queryText ||
                            i.item_supcust.Trim() == queryText || i.item_rem.Trim() == queryText ||
                            i.item_barcode.Trim() == queryText || i.item_name.Trim() == queryText);
            }
            else
            {
                queryableItemSource = queryableItemSource.Where(i =>
                            i.item_no.Contains(queryText) || i.item_subno.Contains(queryText) ||
                            i.item_supcust.Contains(queryText) || i.item_rem.Contains(queryText) ||
                            i.item_barcode.Contains(queryText) || i.item_name.Contains(queryText));
            }

            return queryableItemSource;
        }
    }
}
