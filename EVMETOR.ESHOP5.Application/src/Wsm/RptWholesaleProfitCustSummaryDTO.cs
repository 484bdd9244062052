/*
 * One row of the customer profit report. All figures are non-nullable decimals named after the
 * query aliases, and profit_rate is a plain fraction such as 0.4, not a formatted percentage.
 */
namespace EVMETOR.ESHOP5.Application.Wsm
{
    using EVMETOR.ESHOP5.Application.Core;
    
    public class RptWholesaleProfitCustSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string supcust_no { get; set; }

        public string cust_name { get; set; }

        /// <summary>
        /// A net quantity: RI lines subtract, so it can be negative.
        /// </summary>
        public decimal so_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal so_amt { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal cost_amt { get; set; }

        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal profit_rate { get; set; }

    }
}
