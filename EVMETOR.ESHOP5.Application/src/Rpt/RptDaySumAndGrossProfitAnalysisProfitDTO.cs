/*
 * Holds one row of the daily sales and gross profit report, with property names matching the SQL
 * aliases so each column maps by name. Rates are fractions of profit over amount, and 0 when the
 * amount is zero.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaySumAndGrossProfitAnalysisProfitDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// oper_date is a string, so no date conversion happens on this side.
        /// </summary>
        public string oper_date { get; set; }

        #region 统计合计
        //总合计
        public decimal? total_amt { get; set; }//销售金额
        public decimal? avg_cost_amt { get; set; }//销售成本
        public decimal? avg_profit_amt { get; set; }//销售毛利
        public decimal? avg_rate { get; set; }//销售毛利率
        
        //零售合计
        public decimal? sale_amt { get; set; }//零售金额
        public decimal? sale_cost { get; set; }//零售成本
        public decimal? sale_profit { get; set; }//零售毛利
        public decimal? sale_rate { get; set; }//零售毛利率

        //批发合计
        public decimal? so_amt { get; set; }//批发金额
        public decimal? so_cost { get; set; }//批发成本
        public decimal? so_profit { get; set; }//批发毛利
        public decimal? so_rate { get; set; }//批发毛利率
        #endregion
    }
}
