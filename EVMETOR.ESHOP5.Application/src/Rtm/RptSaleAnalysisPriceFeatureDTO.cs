/*
 * Holds one report row per branch and price feature: names, sale, return and given figures, net
 * totals, profit, stock and share columns. The property names match the column aliases produced by
 * the report SQL.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisPriceFeatureDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string price_feature_id { get; set; }
        public string price_feature_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_amt { get; set; }
        public decimal? giv_qty { get; set; }
        public decimal? giv_amt { get; set; }
        public decimal? sum_qty { get; set; }
        public decimal? sum_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? stock_cost_amt { get; set; }
        /// <summary>
        /// Share columns are fractions of the overall totals rather than percentages, so 0.25 means
        /// a quarter. They are 0 when the total is zero.
        /// </summary>
        public decimal? sale_per { get; set; }
        public decimal? profit_per { get; set; }
        public decimal? stock_cost_per { get; set; }
    }
}
