/*
 * Row shape for the same-day sales report. Properties bind to the query's column aliases by name,
 * and the nullable decimals take SQL NULLs.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class MRptTodaySalesDTO : BasePhoneReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate { get; set; }
        /// <summary>
        /// 储值充值金额
        /// </summary>
        public decimal? czcz_amt { get; set; }
        /// <summary>
        /// 项目充值金额
        /// </summary>
        public decimal? xmcz_amt { get; set; }
        /// <summary>
        /// 计次充值金额
        /// </summary>
        public decimal? jc_amt { get; set; }
        /// <summary>
        /// 券包充值金额
        /// </summary>
        public decimal? qb_amt { get; set; }
        /// <summary>
        /// 其他充值汇总金额
        /// </summary>
        public decimal? other_amt
        {
            get
            {
                // Adds up the four top-up amounts, counting a missing one as 0, so the result is
                // never null. For example, 100, null, 20 and 5 give 125.
                return (this.czcz_amt ?? 0) + (this.xmcz_amt ?? 0) + (this.jc_amt ?? 0) + (this.qb_amt ?? 0);
            }
        }
        /// <summary>
        /// The branch's share of total sales as a fraction rounded to two places, such as 0.25.
        /// </summary>
        public decimal? sale_sumamt { get; set; }
    }
}
