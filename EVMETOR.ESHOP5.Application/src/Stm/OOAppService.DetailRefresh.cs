/*
 * Builds detail rows for this sheet from distinct item info, then keeps their money fields in step
 * with quantity and price. Detail rows start with zero quantities and amounts. Scan, item and
 * import refreshes then derive the cost subtotal, the sale total, the tax inside the subtotal and
 * a margin rate. Import first copies the mapped DataRow columns onto the row. The Fresh overrides
 * recompute only the subtotal.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Stm
{
    //商品报溢
    public partial class OOAppService : BaseFSBusinessAppService<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO,BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Purchase spec and tax become the row's spec and tax, and average cost becomes
        /// cost_price; every quantity and amount starts at zero and memo starts empty.
        /// </summary>
        protected override List<OODetailDTO> Convert2TDetailDTO(System.Linq.IQueryable<DistinctInnerItemInfo>items)
        {
            var detailItems = items.Select(item => new OODetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax=item.purchase_tax,
                unit_no=item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                large_qty=0,
                real_qty=0,
                sale_price=item.sale_price,
                price=item.price,
                cost_price=item.avg_cost,
                sub_amt=0,
                sale_total=0,
                tax_amt=0,
                memo = "",
            });
            // The projection runs against the query source only here, when ToList enumerates it.
            return detailItems.ToList();
        }

     
        /// <summary>
        /// Only sub_amt changes here; sale_total, tax_amt and avg_rate keep their earlier values.
        /// </summary>
        protected override void FreshDeatil(OODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }
        protected override void RefreshScanDetailDTO(OODetailDTO d)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Tax is taken as already inside sub_amt: with sub_amt 113 and tax 0.13, tax_amt = 113
            // × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            var saleTotal = d.sale_total.GetValueOrDefault(0);
            // Margin over the sale total: sale 200 and cost 150 give 0.25; a zero sale total
            // divides by 1, so the rate becomes minus the subtotal.
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);

        }
      
        protected override void FreshItem(OOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }
        /// <summary>
        /// Applies the same formulas to item rows as RefreshScanDetailDTO applies to detail rows.
        /// </summary>
        protected override void RefreshItemDTO(OOItemDTO d)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            var saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);

        }
        protected override void RefreshImportDetailDTO(OODetailDTO d)
        {
            // A missing spec counts as 1, so large_qty then equals real_qty; with real_qty 24 and
            // spec 12 it is 2.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            var saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }
        protected override void RefreshImportDetailDTO(OODetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            foreach (var map in columnMaps)
            {
                // Any destination not listed is ignored, and a later map with the same destination
                // overwrites an earlier one.
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[map.source]);
                        // A null quantity compares false here and stays null, and only negative
                        // values are reset to 0.
                        if (d.real_qty < 0)
                            d.real_qty = 0;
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
            // These steps run after the loop so they use the imported quantity; a row with no
            // real_qty map keeps its old quantity.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            var saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

    }
}
