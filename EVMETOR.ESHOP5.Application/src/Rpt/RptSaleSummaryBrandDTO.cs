/*
 * Row shape for a sales summary keyed by item brand code and brand name. It holds quantity,
 * amount, cost, profit, margin, sale share and pre-tax amount and cost.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryBrandDTO : BaseReportDTO
    {
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? sale_rate { get; set; }
        public decimal? not_tax_amt { get; set; }
        public decimal? not_tax_cost_amt { get; set; }
    }
}
