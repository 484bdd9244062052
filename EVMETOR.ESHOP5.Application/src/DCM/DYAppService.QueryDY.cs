/*
 * Imports rows into sheet detail DTOs and reports per-item quantities still open on approved
 * sheets. Import mapping copies six columns by destination name, then derives amounts from
 * quantity, price and tax. The query sums real minus ordered quantity for each item.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO,
        t_pm_sheet_master, t_pm_sheet_detail>
    {
        protected override void RefreshImportDetailDTO(DYDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            base.RefreshImportDetailDTO(d, columnMaps, importData);

            // Columns whose dest matches none of these cases are ignored here, and fields with no
            // mapped column keep their prior values.
            foreach (ImportColumnMap mapRow in columnMaps)
            {
                switch (mapRow.dest)
                {
                    case "send_qty":
                        d.send_qty = importData[mapRow.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = importData[mapRow.source].TryDec();
                        break;
                    case "price":
                        d.price = importData[mapRow.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[mapRow.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[mapRow.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[mapRow.source].TryDateTime();
                        break;
                }
            }

            // A missing spec divides by 1. For example, real_qty 24 with spec 12 gives large_qty
            // 2.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // Treats tax as already included in sub_amt, so 113 at tax 0.13 gives 113*0.13/1.13 =
            // 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (d.tax.GetValueOrDefault() + 1);
            // Margin as a share of sale_total, e.g. (150-120)/150 = 0.2; a zero total divides by 1
            // instead.
            d.avg_rate = (d.sale_total.GetValueOrDefault() - d.sub_amt.GetValueOrDefault()) / (d.sale_total.GetValueOrDefault() == 0 ? 1 : d.sale_total.GetValueOrDefault());
        }

        public List<StockModel> QueryDY(string dBranchNo, List<string> itemNos)
        {
            // Today at midnight, made by formatting and reparsing the date in the current culture,
            // so sheets valid through today still count.
            var dt = DateTime.Parse(DateTime.Now.ToString("d"));
            // Keeps only approved sheets whose branch matches the first four characters of
            // dBranchNo, so it needs at least four. A null order_qty counts as zero, and only
            // lines whose real_qty exceeds it are summed.
            var query = Repository.t_pm_sheet_detail.Join(Repository.t_pm_sheet_master, p => p.sheet_no, m => m.sheet_no, (p, m) => new { p, m })
               .Where(m => m.m.approve_flag == "1" && m.m.d_branch_no == dBranchNo.Substring(0, 4) && m.m.valid_date >= dt && itemNos.Contains(m.p.item_no) && m.p.real_qty > (m.p.order_qty == null ? new decimal?(0) : m.p.order_qty))
               .GroupBy(p => p.p.item_no, p => p.p)
               .Select(p => new StockModel
               {
                   item_no = p.Key,
                   dyqty = p.Sum(e => e.real_qty - (e.order_qty == null ? new decimal?(0) : e.order_qty))
               }).ToList();
            return query;
        }
    }
}
