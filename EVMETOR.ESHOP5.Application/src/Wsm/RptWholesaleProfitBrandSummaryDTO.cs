/*
 * One row of the brand profit report, with properties named to match the query's column aliases.
 * The amounts are nullable decimals, and profit_per is text that becomes a percentage string on
 * export.
 */
namespace EVMETOR.ESHOP5.Application.Wsm
{
    using EVMETOR.ESHOP5.Application.Core;
    
    public class RptWholesaleProfitBrandSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? sub_amt { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? profit_amt { get; set; }

        public string profit_per { get; set; }

    }
}
