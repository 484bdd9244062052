/*
 * Turns a scanned sub-barcode into a filled RTDetailDTO for a purchase sheet, and maps a component
 * item number to the combined item that contains it. GetScanDetail runs a fixed chain: barcode
 * lookup, ValidItemSup, item lookup with or without places, ValidateItems, GetFirstItem, then
 * price and code-name completion and DTO conversion. Each failing step writes msg and returns 0;
 * only a fully built detail returns 1.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity.Core.Objects;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns the item with combine_sta "4" whose split rows list itemNo as a component, or
        /// itemNo unchanged when none matches; if several match, the first one returned by the
        /// query wins.
        /// </summary>
        public string ItemConvert(string itemNo)
        {
            var result = itemNo;
            var items = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                .Where(h => h.i.combine_sta == "4" && h.c.item_no == itemNo).Select(h => h.i.item_no).ToList();
            if (items.Any())
                result = items.First();
            return result;
        }

        public override int GetScanDetail(string stockNo, string itemBarcode, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out RTDetailDTO detailDTO, ref string msg)
        {
            // detailDTO stays null on every path that returns 0.
            detailDTO = null;
            var barcode = Repository.t_bd_item_barcode.FirstOrDefault(t => t.item_barcode == itemBarcode);
            if (barcode == null || string.IsNullOrEmpty(barcode.item_no))
            {
                msg = string.Format("扫描的子码【{0}】不存在！", itemBarcode);
                return 0;
            }
            var itemNo = barcode.item_no;
            var itemNos = new List<string>() { itemNo };
            // A missing key reads as an empty string, and an empty requirePlace selects the lookup
            // that ignores places.
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? dicQueryParams["discount"] : "");
            if (ValidItemSup(itemNo, curOperId, dicQueryParams, ref msg) == 0)
                return 0;
            List<InnerItemInfo> items = new List<InnerItemInfo>();

            if (string.IsNullOrEmpty(requirePlace)) //商品不需要考虑档口
            {
                items = GetItemsWithNoPlacesForPublic(stockNo, curOperId, itemNos, itemBarcode);
            }
            else//商品必须考虑档口
            {
                items = GetItemsWithPlacesForPublic(stockNo, curOperId, itemNos, itemBarcode);
            }

            List<InnerItemInfo> firstItems = null;
            var validateResult = ValidateItems(items, itemNo, out firstItems, ref msg);
            if (validateResult == 0)
                return 0;
            var firstItem = GetFirstItem(itemNo, firstItems);
            if (firstItem != null)
            {
                // Items with combine_sta "1" are rejected before any price is filled.
                if (string.Equals(firstItem.combine_sta, "1"))
                {
                    msg = "款号【" + firstItem.item_no + "】类型为捆绑商品,不允许发生采购业务！";
                    return 0;
                }
                CompletePriceInfo(firstItem, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(firstItem);
                // Applied after CompletePriceInfo, so a non-empty discount replaces whatever num1
                // that step left.
                if (!string.IsNullOrEmpty(discount))
                {
                    firstItem.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(firstItem, itemBarcode);
                // count is copied as given, null included, before RefreshScanDetailDTO runs.
                detailDTO.real_qty = count;
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            // Reached when ValidateItems passed but GetFirstItem found no item.
            msg = $"商品【{itemNo}】不存在！";
            return 0;
        }
    }
}
