/*
 * Holds one row of a daily summary per branch and day, with nullable quantity and amount pairs for
 * sale, ret, giv and the sum totals, and oper_date kept as text.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaySumAndGrossProfitAnalysisSumDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }

        #region 统计合计
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_amt { get; set; }
        public decimal? giv_qty { get; set; }
        public decimal? giv_amt { get; set; }
        public decimal? sum_qty { get; set; }//实销数量
        public decimal? sum_amt { get; set; }//实销金额
        #endregion

    }
}
