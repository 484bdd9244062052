/*
 * Recomputes derived quantity, amount, tax and margin fields on purchase detail and item DTOs. The
 * scan and item refreshes keep sub_amt as supplied. The import refreshes rebuild sub_amt from
 * price times real_qty and also fill send_amt. The overload taking column maps first copies mapped
 * cells from a DataRow into the DTO, then applies the same formulas. Tax is treated as a rate
 * already included in sub_amt.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Collections.Generic;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService:PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region refresh
        protected override void RefreshScanDetailDTO(PIDetailDTO d)
        {
            // A missing spec counts as 1, so large_qty equals real_qty; with real_qty 24 and spec
            // 12 it is 2.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // Takes the tax out of a tax-inclusive sub_amt: sub_amt 113 at tax 0.13 gives 113 ×
            // 0.13 / 1.13 = 13, and untaxed_income below gives 100.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            // The scan path resets send_amt to zero, while the import paths price the send
            // quantity.
            d.send_amt = 0;
            decimal t = d.sale_total.GetValueOrDefault();
            // Margin as a share of sale_total, with 0 returned instead of dividing by zero;
            // sale_total 150 and sub_amt 120 give 0.2, and difference_price is 30.
            d.avg_rate = t == 0 ? 0 : (t - d.sub_amt.GetValueOrDefault()) / t;
            d.difference_price = t - d.sub_amt.GetValueOrDefault();
            d.untaxed_income = d.sub_amt.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
        }

        protected override void RefreshItemDTO(PIItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal t = d.sale_total.GetValueOrDefault();
            d.avg_rate = t == 0 ? 0 : (t - d.sub_amt.GetValueOrDefault()) / t;
            d.difference_price = t - d.sub_amt.GetValueOrDefault();
            d.untaxed_income = d.sub_amt.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
        }

        protected override void RefreshImportDetailDTO(PIDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            // sub_amt is overwritten here, so the tax, margin and untaxed figures below follow
            // price and real_qty rather than any earlier sub_amt.
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal t = d.sale_total.GetValueOrDefault();
            d.avg_rate = t == 0 ? 0 : (t - d.sub_amt.GetValueOrDefault()) / t;
            // send_qty is priced at the purchase price, e.g. 2 × 5 = 10, while sale_total above
            // already counts send_qty in its quantity.
            d.send_amt = d.price.GetValueOrDefault() * d.send_qty.GetValueOrDefault();
            d.difference_price = t - d.sub_amt.GetValueOrDefault();
            d.untaxed_income = d.sub_amt.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());

        }

        protected override void RefreshImportDetailDTO(PIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap c in columnMaps)
            {
                // Unlisted destinations are ignored and unmapped fields keep their values; if two
                // maps share a dest, the later one wins.
                switch (c.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[c.source].TryDec();
                        break;
                    case "price":
                        d.price = importData[c.source].TryDec();
                        break;
                    case "send_qty":
                        d.send_qty = importData[c.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[c.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[c.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[c.source].TryDateTime();
                        break;
                }
            }
            // Runs after the loop so the formulas use the imported values.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal t = d.sale_total.GetValueOrDefault();
            d.avg_rate = t == 0 ? 0 : (t - d.sub_amt.GetValueOrDefault()) / t;
            d.send_amt = d.price.GetValueOrDefault() * d.send_qty.GetValueOrDefault();
            d.difference_price = t - d.sub_amt.GetValueOrDefault();
            d.untaxed_income = d.sub_amt.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
        }
        #endregion
    }
}
