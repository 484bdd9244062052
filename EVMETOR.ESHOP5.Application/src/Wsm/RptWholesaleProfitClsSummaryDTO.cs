/*
 * One row of the item-class profit report, shaped like the brand row but with class code and name.
 * profit_per is text because the totals SQL converts the ratio to varchar.
 */
namespace EVMETOR.ESHOP5.Application.Wsm
{
    using EVMETOR.ESHOP5.Application.Core;
    
    public class RptWholesaleProfitClsSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? sub_amt { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? profit_amt { get; set; }

        public string profit_per { get; set; }

    }
}
