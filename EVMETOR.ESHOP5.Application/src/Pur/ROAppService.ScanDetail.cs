/*
 * Purchase-sheet detail logic for scanned barcodes: it resolves a barcode to an item, validates
 * the item and builds a detail DTO with price, discount and scanned quantity. It also recomputes
 * barcode table rows from their quantity and price. It maps a component item to its combined item,
 * and decides whether a saved detail row counts as changed. Failures are reported through a return
 * of 0 plus the ref message rather than by exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            // Rewrites each row in place: real_qty takes the qty value, and sub_amt becomes qty
            // times valid_price, e.g. qty 3 and valid_price 2.5 give sub_amt 7.5.
            for (var i = 0; i < bdTable.Rows.Count; i++)
            {
                var row = bdTable.Rows[i];

                var real_qty = SIConverter.TryDec(row["real_qty"], 1);
                var qty = SIConverter.TryDec(row["qty"], 0);
                var sub_amt = SIConverter.TryDec(row["sub_amt"], 0);
                var tax = SIConverter.TryDec(row["tax"], 0);
                var valid_price = SIConverter.TryDec(row["valid_price"], 0);

                row["real_qty"] = qty;
                row["sub_amt"] = qty * valid_price;
            }
        }

        public string ItemConvert(string itemNo)
        {
            string result = itemNo;
            // Joins item info to combination/split rows where the info item is the combination
            // item, keeping combine_sta "4" entries that list itemNo as a component. If several
            // match, the first listed wins; with no match the input comes back unchanged.
            var m = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new {i, c})
                .Where(h => h.i.combine_sta == "4" && h.c.item_no == itemNo).Select(h => h.i.item_no).ToList();
            if (m.Any())
            {
                result = m.First();
            }
            return result;
        }

        /// <summary>
        /// Returns 1 with detailDTO filled on success. It returns 0 with msg set and detailDTO null
        /// when the barcode, supplier check, item validation or item type fails.
        /// </summary>
        public override int GetScanDetail(string stockNo, string itemBarcode, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out RODetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            var bar = Repository.t_bd_item_barcode.FirstOrDefault(t => t.item_barcode == itemBarcode);
            if (bar == null || string.IsNullOrEmpty(bar.item_no))
            {
                msg = string.Format("扫描的子码【{0}】不存在！", itemBarcode);
                return 0;
            }
            var itemNo = bar.item_no;
            var itemNoList = new List<string>{ itemNo };
            // A missing key gives an empty string, which selects the lookup without places and
            // skips the discount override.
            var requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");
            var discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");

            if (ValidItemSup(itemNo, curOperId, dicQueryParams, ref msg) == 0)
            {
                return 0;
            }

            var items = new List<InnerItemInfo>();
            if (string.IsNullOrEmpty(requirePlace))
            {
                items = GetItemsWithNoPlacesForPublic(stockNo, curOperId, itemNoList, itemBarcode);
            }
            else
            {
                items = GetItemsWithPlacesForPublic(stockNo, curOperId, itemNoList, itemBarcode);
            }
            // 校验商品基础资料是否完善
            List<InnerItemInfo> innerItem = null;
            if (ValidateItems(items, itemNo, out innerItem, ref msg) == 0)
            {
                return 0;
            }

            var firstItem = GetFirstItem(itemNo, innerItem);

            if (firstItem != null)
            {
                // combine_sta "1" items are refused outright before any pricing work is done.
                if (string.Equals(firstItem.combine_sta, "1"))
                {
                    msg = "款号【" + firstItem.item_no + "】类型为捆绑商品,不允许发生采购业务！";
                    return 0;
                }

                // Prices are completed before the discount override, so a supplied discount
                // replaces whatever num1 pricing set.
                CompletePriceInfo(firstItem, stockNo, dicQueryParams, curOperId, curBranchNo);

                CompleteProCodeName(firstItem);

                if (!string.IsNullOrEmpty(discount))
                {
                    // Convert.ToDecimal throws on a non-numeric discount string instead of
                    // returning 0.
                    firstItem.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(firstItem, itemBarcode);
                // The scanned count, possibly null, is stored on real_qty before
                // RefreshScanDetailDTO is called on the DTO.
                detailDTO.real_qty = count;
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            msg = "商品【" + itemNo + "】不存在！";
            return 0;
        }

        /// <summary>
        /// Only item_no, valid_price, real_qty and memo are compared. A difference in any other
        /// field alone returns false.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_pm_sheet_detail originModel, t_pm_sheet_detail model)
        {
            if (originModel.item_no != model.item_no) return true;
            if (originModel.valid_price != model.valid_price) return true;
            if (originModel.real_qty != model.real_qty) return true;
            if (originModel.memo != model.memo) return true;
            return false;
        }

    }
}
