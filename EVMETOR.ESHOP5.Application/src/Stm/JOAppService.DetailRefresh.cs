/*
 * Turns item rows into zeroed detail DTOs for this sheet type and recomputes the derived figures
 * on detail and item DTOs after scanning, importing or column-mapped importing. Every refresh
 * method uses the same formulas: large-unit quantity, cost amount, sale total, tax contained in
 * the cost amount, and margin rate. The mapped-import overload first copies the mapped columns
 * from a data row into the DTO and then recomputes, so the totals reflect the imported values.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region override TD relative
        protected override List<JODetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // New rows start with zero quantities and amounts and an empty memo. Spec and tax come
            // from the purchase fields, and cost_price comes from avg_cost.
            return items.Select(item => new JODetailDTO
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
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                stock_qty = item.stock_qty
            }).ToList();
        }

        protected override void RefreshScanDetailDTO(JODetailDTO d)
        {
            // A null spec counts as 1. For example, real_qty 24 with spec 12 gives large_qty 2.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // This treats sub_amt as tax-inclusive and extracts the tax part, so sub_amt 113 with
            // tax 0.13 gives 113 * 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            var tot = d.sale_total ?? 0;
            // Margin is measured against sale_total: 150 sale and 120 cost gives 0.2. When
            // sale_total is 0 the divisor becomes 1, so the result is -sub_amt.
            d.avg_rate = (tot - (d.sub_amt ?? 0)) / (tot == 0 ? 1 : tot);
        }

        protected override void RefreshItemDTO(JOItemDTO d)
        {
            // Same formulas as the scan refresh, applied to item DTOs.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            var tot = d.sale_total ?? 0;
            d.avg_rate = (tot - (d.sub_amt ?? 0)) / (tot == 0 ? 1 : tot);
        }

        /// <summary>
        /// Same formulas as the scan refresh, with no imported fields applied.
        /// </summary>
        protected override void RefreshImportDetailDTO(JODetailDTO d) {
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            var tot = d.sale_total ?? 0;
            d.avg_rate = (tot - (d.sub_amt ?? 0)) / (tot == 0 ? 1 : tot);
        }

        protected override void RefreshImportDetailDTO(JODetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // Maps whose dest matches none of the cases below are ignored. If two maps share a
            // dest, the later one wins.
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[map.source]);
                        // Negative imported quantities are clamped to zero. A null result compares
                        // false here, so it stays null and later counts as 0.
                        if (d.real_qty < 0)
                            d.real_qty = 0;
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[map.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                }
            }

            // Recomputing after the mapping means the totals use the imported quantity and price.
            // Spec, tax and sale_price keep the DTO's existing values.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            var tot = d.sale_total ?? 0;
            d.avg_rate = (tot - (d.sub_amt ?? 0)) / (tot == 0 ? 1 : tot);
        }

        #endregion
    }
}
