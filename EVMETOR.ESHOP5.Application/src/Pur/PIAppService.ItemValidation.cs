/*
 * Checks purchase-sheet items and builds their DTOs for the purchase service. Item lists go
 * through getItemsEx, which can fill in custom attribute codes before converting and refreshing
 * each DTO. The query helpers split items into those that can be purchased and those that cannot,
 * and for the latter build an HTML-style message grouping item numbers by reason. A sort-key
 * mapper and a pass-through payment-validity setting complete the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using Quartz;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Common.Extensions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Fills itemDTO from a list of items. When attribute codes are enabled, the first item's
        /// codes are copied onto every item, so the whole list ends up with one set of codes.
        /// </summary>
        private void getItemsEx(ref List<PIItemDTO> itemDTO, ref string msg, bool isProCodeOpen, List<DistinctInnerItemInfo> distItems)
        {
            // First() throws InvalidOperationException on an empty list, so distItems must hold at
            // least one item.
            var firstItem = distItems.First();

            if (isProCodeOpen)
            {

                try
                {
                    // If this call throws, the copy loop is skipped and the items keep their own
                    // codes. The failure goes into msg, and the conversion below still runs.
                    CompleteProCodeName(firstItem);
                    distItems.ForEach(p =>
                    {
                        p.pro_code1 = firstItem.pro_code1;
                        p.pro_code2 = firstItem.pro_code2;
                        p.pro_code3 = firstItem.pro_code3;
                        p.pro_code4 = firstItem.pro_code4;
                        p.pro_code5 = firstItem.pro_code5;
                        p.pro_code6 = firstItem.pro_code6;
                    });
                }
                catch (Exception ex)
                {

                    // Appends to any existing message. With msg empty the result starts with a
                    // separator, for example ";label:error text".
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }

            }
            // The ref parameter is replaced with a new list rather than added to. RefreshItemDTO
            // is then applied to each DTO in that list.
            itemDTO = Convert2ItemDTO2New(distItems);
            itemDTO.ForEach(e => RefreshItemDTO(e));
        }

        /// <summary>
        /// Single-item form of the overload above: it fills in codes only on firstItem and converts
        /// just that item.
        /// </summary>
        private void getItemsEx(ref List<PIItemDTO> itemDTO, ref string msg, bool isProCodeOpen, DistinctInnerItemInfo firstItem)
        {
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(firstItem);
                }
                catch (Exception ex)
                {

                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }

            }
            itemDTO = Convert2ItemDTO2(firstItem);
            itemDTO.ForEach(e => RefreshItemDTO(e));
        }

        /// <summary>
        /// Maps a UI sort key to a key selector for the sheet master. A null or empty key returns
        /// null, and any unrecognised key sorts by sheet_no.
        /// </summary>
        protected override Expression<Func<t_pm_sheet_master, object>> CreateOrderByExpressionByVoucher(string sort)
        {
            Expression<Func<t_pm_sheet_master, object>> orderByExpression = null;
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderByExpression = e => e.sheet_no;
                        break;
                    case "order_status":
                        orderByExpression = e => e.order_status;
                        break;
                    case "work_date":
                        orderByExpression = e => new { e.work_date };
                        break;
                    case "supply_name":
                        // The "supply_name" key sorts by the supplier/customer number, not by a
                        // name column.
                        orderByExpression = e => e.supcust_no;
                        break;
                    case "memo":
                        orderByExpression = e => e.memo;
                        break;
                    default:
                        orderByExpression = e => e.sheet_no;
                        break;
                }
            }
            return orderByExpression;
        }

        /// <summary>
        /// Read from _poSetSrv on every access; the value is not cached here.
        /// </summary>
        public int PayValidDay
        {
            get
            {
                return _poSetSrv.PayValidDay();
            }
        }

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // An item is purchasable only when its status is "1", it manages stock, it is not a
            // combined item, and its sale_flag is neither "2" nor "3".
            return items
                .Where(e => e.status == "1")
                .Where(e => e.item_stock == "1" && e.combine_sta != "1")
                .Where(e => e.sale_flag != "2" && e.sale_flag != "3")
                .Where(e => e.combine_sta != "1");
        }


        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Selects the items that break at least one purchasing rule and loads them into memory
            // so they can be grouped below.
            var itemList = items
                .Where(e => e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2" || e.sale_flag == "3")
                .ToList();
            // When no item fails, msg is cleared and the method returns true.
            if (itemList.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            var notAllowed = string.Empty;
            var nonManStock = string.Empty;
            var stopped = string.Empty;
            var discontinued = string.Empty;
            msg = string.Empty;
            // Each item goes into the first bucket it matches, checked in this order: status, then
            // stock, then sale_flag "3", then sale_flag "2". For example, an item with status "0"
            // and sale_flag "3" is listed only under the first heading.
            foreach (var item in itemList)
            {
                if (item.status != "1")
                {
                    // A bucket's heading is written only once, just before its first item number.
                    if (string.IsNullOrWhiteSpace(notAllowed))
                    {
                        notAllowed = "<br>不允许采购：";
                    }
                    notAllowed += string.Format("{0},", item.item_no);
                }
                else
                  if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(nonManStock))
                    {
                        nonManStock = "<br>不管理库存并且非捆绑商品：";
                    }
                    nonManStock += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "3")
                {
                    if (string.IsNullOrWhiteSpace(stopped))
                    {
                        stopped = "<br>已停购：";
                    }
                    stopped += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(discontinued))
                    {
                        discontinued = "<br>已淘汰：";
                    }
                    discontinued += string.Format("{0},", item.item_no);
                }
            }
            // Removes the trailing comma and ends the section with a full stop. For example, items
            // A and B give the heading followed by "A,B。". Sections are appended to msg in this
            // fixed order.
            if (!string.IsNullOrWhiteSpace(notAllowed))
            {
                notAllowed = notAllowed.Substring(0, notAllowed.Length - 1);
                msg += notAllowed + "。";
            }
            if (!string.IsNullOrWhiteSpace(nonManStock))
            {
                nonManStock = nonManStock.Substring(0, nonManStock.Length - 1);
                msg = msg + nonManStock + "。";
            }
            if (!string.IsNullOrWhiteSpace(stopped))
            {
                stopped = stopped.Substring(0, stopped.Length - 1);
                msg = msg + stopped + "。";
            }
            if (!string.IsNullOrWhiteSpace(discontinued))
            {
                discontinued = discontinued.Substring(0, discontinued.Length - 1);
                msg = msg + discontinued + "。";
            }
            // Returns true in both paths, so callers tell the outcome apart by whether msg is
            // empty.
            return true;
        }

    }
}
