/*
 * Builds and recalculates the in/out sheet's detail and item rows. Catalogue items are projected
 * into detail rows with zero quantities and amounts. The refresh methods then recompute the
 * derived amounts from quantity, price, sale price and tax, whether a row was scanned, imported or
 * is an item row. The import variant first copies mapped spreadsheet columns into the row and then
 * does the same recalculation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        protected override List<IODetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Spec, tax and cost come from the purchase fields and avg_cost. Every quantity and
            // amount starts at zero. ToList runs the query here.
            var ret = items.Select(item => new IODetailDTO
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
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
            }).ToList();
            return ret;
        }
        protected override void RefreshScanDetailDTO(IODetailDTO d)
        {
            // A null spec counts as 1, so large_qty is then just real_qty.
            d.large_qty = d.real_qty / (d.spec ?? 1);
            // The lifted decimal arithmetic leaves the amount null if price or quantity is null.
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            // Takes the tax out of a tax-inclusive amount: sub_amt 113 at tax 0.13 gives 113 ×
            // 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt * d.tax / (1 + (d.tax ?? 0));
            var c = d.sale_total ?? 0;
            // This is the margin on the sale total: sale_total 200 and sub_amt 150 give 0.25. When
            // sale_total is null or zero the divisor becomes 1, so the rate equals minus sub_amt.
            d.avg_rate = ((c - (d.sub_amt ?? 0)) / (c == 0 ? 1 : c));
        }
        protected override void RefreshItemDTO(IOItemDTO d)
        {
            // This follows the same formulas as the scanned detail but has no large_qty step.
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (1 + (d.tax ?? 0));
            var c = d.sale_total ?? 0;
            d.avg_rate = ((c - (d.sub_amt ?? 0)) / (c == 0 ? 1 : c));
        }
        //导入用
        protected override void RefreshImportDetailDTO(IODetailDTO d)
        {
            d.large_qty = d.real_qty / (d.spec ?? 1);
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (1 + (d.tax ?? 0));
            var c = d.sale_total ?? 0;
            d.avg_rate = ((c - (d.sub_amt ?? 0)) / (c == 0 ? 1 : c));
        }
        protected override void RefreshImportDetailDTO(IODetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // Only the real_qty, price and item_barcode destinations are read. If two maps share a
            // destination, the later one wins.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[map.source]);
                        break;
                    default:
                        break;
                }
            }
            // The derived amounts are recalculated after the mapped values are applied, so they
            // reflect the imported quantity and price.
            d.large_qty = d.real_qty / (d.spec ?? 1);
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (1 + (d.tax ?? 0));
            var c = d.sale_total ?? 0;
            d.avg_rate = ((c - (d.sub_amt ?? 0)) / (c == 0 ? 1 : c));
        }
    }
}
