/*
 * Recalculates the derived money and quantity fields on detail and item DTOs through overrides of
 * hooks declared by the base service. Each variant computes the line amount, the sale total, the
 * tax portion and the margin rate from the row's own price, quantity and tax fields. The import
 * variants also derive large_qty. The item variant also looks up fabric and lining names in the
 * repository. The column-map overload first copies mapped import cells onto the DTO and only then
 * recomputes, so the derived values reflect the imported data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 扫描货号时需要刷新功能
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshScanDetailDTO(RTDetailDTO d)
        {
            // Null inputs count as 0, so a missing price or quantity gives a zero amount rather
            // than null. send_qty is left out of the cost but added to the sale quantity: with
            // price 10, real_qty 5, send_qty 1 and sale_price 15, sub_amt is 50 and sale_total is
            // 90.
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            // Extracts the tax share from an amount that already includes tax: with tax 0.13 and
            // sub_amt 113, tax_amt is 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            
            decimal sale_total = d.sale_total.GetValueOrDefault(0);
            // Ratio of margin to sale total, (90 - 50) / 90 ≈ 0.444 in the example above. When the
            // sale total is 0 the divisor becomes 1, so the result is -sub_amt.
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);
        }
        /// <summary>
        /// 从导入列刷新（将在自动生成子ID，用sku_id查找关连信息后调用）
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshItemDTO(RTItemDTO d)
        {
            // Same arithmetic as the scan refresh, applied to an item row.
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));

            decimal sale_total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);

            // Each lookup runs its own repository query. FirstOrDefault leaves the name null when
            // no code matches.
            d.fabric_name = Repository.t_bd_fabric_code.Where(a => a.fabric_id == d.fabric_no).Select(a => a.fabric_name).FirstOrDefault();
            d.lining_name = Repository.t_bd_lining_code.Where(a => a.lining_id == d.lining_no).Select(a => a.lining_name).FirstOrDefault();
        }
        /// <summary>
        /// 导入数据后根据某些特殊规则（如果存在）进行刷新
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshImportDetailDTO(RTDetailDTO d)
        {
            // A null spec counts as 1, so large_qty then equals real_qty. With real_qty 24 and
            // spec 12 it is 2.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));

            decimal sale_total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);
        }

        /// <summary>
        /// Mapped cells overwrite DTO fields first, so the calculations below use the imported
        /// quantities and prices.
        /// </summary>
        protected override void RefreshImportDetailDTO(RTDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // 设置指定列（如果存在导入数据）
            foreach (var m in columnMaps)
            {
                // A dest not listed here is ignored. If two maps share a dest, the later one wins.
                switch (m.dest)
                {
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[m.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[m.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[m.source]);
                        break;
                }
            }
            // 根据特定规则设置其他字段
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            // Runs after the column copy, so an imported price or real_qty changes sub_amt,
            // tax_amt and avg_rate together.
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));

            decimal sale_total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);
        }
    }
}
