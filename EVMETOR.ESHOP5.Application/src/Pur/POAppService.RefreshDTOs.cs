/*
 * Builds purchase-order detail DTOs from item info and recalculates their money fields after a
 * scan, an item edit or an import. Convert2TDetailDTO starts a detail with zero quantities and
 * amounts, and each Refresh method then derives subtotal, sale total and included tax from price,
 * quantities and tax rate. The import variants also set the large-unit quantity and either zero
 * the price or read quantities and price from mapped columns of a data row. ItemConvert maps an
 * item number to the combined item that lists it as a component.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Copies the item fields into a new detail; spec and purchase_spec both take the purchase
        /// spec, tax takes the purchase tax and cost_price takes the average cost, while
        /// quantities, amounts and memo start empty so a Refresh method must fill them.
        /// </summary>
        protected override PODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string item_barcode)
        {
            var d = new PODetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                combine_sta = item.combine_sta,
                package_ratio = item.package_ratio,
                purchase_spec = item.purchase_spec,

                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name
            };


            return d;
        }

        protected override void RefreshScanDetailDTO(PODetailDTO d)
        {
            // Subtotal uses only the real quantity, but the sale total also counts send_qty; for
            // example, price 10, sale price 12, real 3 and send 1 give sub_amt 30 and sale_total
            // 48.
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // Tax is treated as already inside the subtotal, so with sub_amt 30 and tax 0.2 the
            // tax amount is 30 × 0.2 / 1.2 = 5; it must run after sub_amt is set.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
        }

        protected override void RefreshItemDTO(POItemDTO d)
        {
            // Applies the same three formulas as the scan refresh, here to order items.
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
        }

        protected override void RefreshImportDetailDTO(PODetailDTO d)
        {
            // Zeroing the price makes sub_amt and tax_amt come out as 0 below, while sale_total
            // still follows the sale price.
            d.price = 0;
            // Converts to large units with spec defaulting to 1 when missing, so 24 with spec 12
            // gives 2.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
        }

        protected override void RefreshImportDetailDTO(PODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Maps whose dest is not one of the three names are ignored, fields without a map keep
            // their earlier values, and a later map for the same dest overwrites an earlier one.
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(importData[columnMap.source]);
                        continue;

                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        continue;

                    case "price":
                        d.price = SIConverter.TryDec(importData[columnMap.source]);
                        continue;
                }
            }

            // The totals are recomputed only after every mapped value is read, so they use the
            // imported quantities and price.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
        }



        public string ItemConvert(string itemNo)
        {
            var rt = itemNo;
            // Joins items with a combine_sta of "4" to their split rows, keeping each such item
            // that has the given number as a component.
            var qit_itemNo = from i in Repository.t_bd_item_info
                                   join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                   where i.combine_sta == "4" && c.item_no == itemNo
                                   select i.item_no;

            var items = qit_itemNo.ToList();

            // With no match the given number is returned unchanged; with several, the first in the
            // list's order wins.
            if (items.Any())
            {
                rt = items.First();
            }

            return rt;
        }

    }
}
