using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Services;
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
            // A whitespace-only itemNo becomes "", and the search text is always trimmed.
            string queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";

            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
            {
                // With no search text, the full item query is returned unfiltered.
                return items;
            }
            if (exactMatch)
            {
                // Both sides are trimmed, so padded column values still match. A match in any one
                // of the six fields is enough.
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
                // Entity Framework turns Contains into a LIKE on the untrimmed columns.
                return items.Where(i => i.item_no.Contains(queryText)
                    || i.item_subno.Contains(queryText)
                    || i.item_supcust.Contains(queryText)
                    || i.item_rem.Contains(queryText)
                    || i.item_barcode.Contains(queryText)
                     || i.item_name.Contains(queryText)
                    );
            }
        }

        /// <summary>
        /// Returns 1 when the items pass and 0 when they are rejected, with msg set only on
        /// rejection. validItems is always assigned, and it stays empty on rejection.
        /// </summary>
        private int ValidateItems(List<DistinctInnerItemInfo> items, string itemNo
            , out List<DistinctInnerItemInfo> validItems
            , string areaNo, string branchNo
            , bool isAreaLogin
            , ref string msg)
        {
            validItems = new List<DistinctInnerItemInfo>();
            // A null list is handled like an empty one, so the caller gets the not-found message
            // instead of an exception.
            items = items ?? new List<DistinctInnerItemInfo>();
            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            if (items.Count == 1)
            {
                var oneItem = items.First();
                // A non-"0000" branch is refused when branch_price is the string "0".
                if (branchNo != "0000" && oneItem.branch_price == "0")
                {
                    msg = string.Format("商品【{0}】不允许分店变价！", itemNo);
                    return 0;
                }
                if (isAreaLogin && oneItem.branch_price == "0")
                {
                    // This looks up the area of branch "0000" on every call that reaches it, so an
                    // area login counts only when its areaNo matches that area's id.
                    var defAreaNo = new CommonAppService().QueryBranchAreasByBranchId("0000").id;
                    if (areaNo != defAreaNo)
                    {
                        msg = string.Format("商品【{0}】不允许分店变价！", itemNo);
                        return 0;
                    }
                }
                validItems = items;
                return 1;
            }
            validItems = items;
            return 1;

        }

        private List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // A null sale_price becomes 0 here, before the records are compared.
            var distinctItems = items.Select(i =>
                new DistinctInnerItemInfo
                {
                    item_no = i.item_no,
                    valid_days = i.valid_days,
                    item_name = i.item_name,
                    item_subno = i.item_subno,
                    item_size = i.item_size,
                    item_price = i.item_price,
                    item_rem = i.item_rem,
                    item_supcust = i.item_supcust,
                    item_clsno = i.item_clsno,
                    item_brand = i.item_brand,
                    unit_no = i.unit_no,
                    pro_code1 = i.pro_code1,
                    pro_code2 = i.pro_code2,
                    pro_code3 = i.pro_code3,
                    pro_code4 = i.pro_code4,
                    pro_code5 = i.pro_code5,
                    pro_code6 = i.pro_code6,
                    main_supcust = i.main_supcust,
                    purchase_spec = i.purchase_spec,
                    shipment_spec = i.shipment_spec,
                    purchase_tax = i.purchase_tax,
                    sale_tax = i.sale_tax,
                    combine_sta = i.combine_sta,
                    item_stock = i.item_stock,
                    status = i.status,
                    stock_type = i.stock_type,
                    branch_no = i.branch_no,
                    sale_flag = i.sale_flag,
                    price = i.price,
                    base_price = i.base_price,
                    sale_price = i.sale_price ?? 0,
                    vip_price = i.vip_price,
                    scheme_price = i.scheme_price,
                    vip_price2 = i.vip_price2,
                    vip_price3 = i.vip_price3,
                    vip_price4 = i.vip_price4,
                    vip_price5 = i.vip_price5,
                    base_price1 = i.base_price1,
                    base_price2 = i.base_price2,
                    base_price3 = i.base_price3,
                    base_price4 = i.base_price4,
                    base_price5 = i.base_price5,
                    base_price6 = i.base_price6,
                    base_price7 = i.base_price7,
                    base_price8 = i.base_price8,
                    product_area = i.product_area,
                    branch_price = i.branch_price,
                    stock_qty = i.stock_qty,
                    avg_cost = i.avg_cost
                }
                ).Distinct(new InnerItemInfoComparer()).ToList();
            // Enumerable.Distinct keeps the first record of each set the comparer treats as equal,
            // so the input order decides which duplicate survives.
            return distinctItems;
        }
    }
}
