/*
 * One row of the season profit report, holding the class-report fields plus season code and name.
 * profit_per is text because the totals SQL converts the ratio to varchar.
 */
namespace EVMETOR.ESHOP5.Application.Wsm
{
    using EVMETOR.ESHOP5.Application.Core;
    
    public class RptWholesaleProfitSeasonSummaryDTO : BaseReportDTO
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

        /// <summary>
        /// 季节编号
        /// </summary>
        public string season_no { get; set; }

        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }

    }
}
