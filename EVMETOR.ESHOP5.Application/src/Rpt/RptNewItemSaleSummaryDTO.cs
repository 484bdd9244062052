/*
 * Row type for an item sales summary per branch and item. It holds sold quantity and amount, cost,
 * retail and average sale price, profit and margin rate, and a build date kept as a string; the
 * nullable decimals let missing figures stay null.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptNewItemSaleSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? avg_sale_price { get; set; }
        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_rate { get; set; }
        public string build_date { get; set; }
    }
}
