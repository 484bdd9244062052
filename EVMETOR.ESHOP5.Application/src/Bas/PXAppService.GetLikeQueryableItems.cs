/*
 * Filters the item query for a stock number and operator by a search text: a blank text returns
 * every item, and otherwise it returns items whose number, sub-number, supcust, remark, barcode or
 * name equals or contains the trimmed text. The filter stays deferred until the caller enumerates
 * the query.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 价格表应用服务
    /// </summary>
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {

        private IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            IQueryable<InnerItemInfo> items = GetAllQueryableItems(stockNo, curOperId);
            // A null or whitespace-only itemNo becomes an empty string, while "  A01 " becomes
            // "A01".
            string queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";

            // An empty search text returns the base query without any filter.
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
            {
                return items;
            }
            if (exactMatch)
            {
                // Stored values are trimmed before comparison, so a stored " A01" equals "A01".
                return items.Where(i => i.item_no.Trim() == queryText
                    || i.item_subno.Trim() == queryText
                    || i.item_supcust.Trim() == queryText
                    || i.item_rem.Trim() == queryText
                    || i.item_barcode.Trim() == queryText
                     || i.item_name.Trim() == queryText
                    );
            }
            else
            {
                // Substring match on untrimmed fields.
                return items.Where(i => i.item_no.Contains(queryText)
                    || i.item_subno.Contains(queryText)
                    || i.item_supcust.Contains(queryText)
                    || i.item_rem.Contains(queryText)
                    || i.item_barcode.Contains(queryText)
                     || i.item_name.Contains(queryText)
                    );
            }
        }

    }
}
