/*
 * Supplies item lookups for the combine/split sheet service. GetLikeQueryableItems narrows every
 * item from GetAllQueryableItems by search text that is matched against six item fields, either
 * exactly or by substring. getItemsEx fills in price data on one item and then converts it to a
 * CSItemDTO.
 */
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
        /// The incoming itemDTO argument is never read; it is replaced by the converted result.
        /// </summary>
        private CSItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo, CSItemDTO itemDTO, DistinctInnerItemInfo item)
        {
            // Prices are completed on item before Convert2ItemDTO reads it.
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

            // Null, empty or whitespace-only input becomes ""; for example, "  A01 " becomes
            // "A01".
            var queryText =
                !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim())
                    ? itemNo.Trim()
                    : "";
            // With no search text, the whole unfiltered source is returned.
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim())) return queryableItemSource;

            if (exactMatch)
            {
                // Stored fields are trimmed before comparison, so a stored " A01" equals the query
                // "A01"; a match on any one field is enough.
                queryableItemSource = queryableItemSource.Where(i =>
                            i.item_no.Trim() == queryText || i.item_subno.Trim() == queryText ||
                            i.item_supcust.Trim() == queryText || i.item_rem.Trim() == queryText ||
                            i.item_barcode.Trim() == queryText || i.item_name.Trim() == queryText);
            }
            else
            {
                // This is a substring test on the untrimmed fields, so "01" matches the item_no
                // "A01".
                queryableItemSource = queryableItemSource.Where(i =>
                            i.item_no.Contains(queryText) || i.item_subno.Contains(queryText) ||
                            i.item_supcust.Contains(queryText) || i.item_rem.Contains(queryText) ||
                            i.item_barcode.Contains(queryText) || i.item_name.Contains(queryText));
            }

            return queryableItemSource;
        }
    }
}
