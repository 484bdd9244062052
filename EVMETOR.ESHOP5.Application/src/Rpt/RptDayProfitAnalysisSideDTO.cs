/*
 * Holds one row of the daily profit by sale way report, with property names matching the row
 * query's aliases.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDayProfitAnalysisSideDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }
        /// <summary>
        /// Carries the label text produced in SQL, not the raw flag code.
        /// </summary>
        public string item_sup_flag { get; set; }
        
        #region 统计合计
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// A fraction, not a percentage, and 0 when the sales amount is zero.
        /// </summary>
        public decimal? avg_percent { get; set; }
        #endregion
    }
}
