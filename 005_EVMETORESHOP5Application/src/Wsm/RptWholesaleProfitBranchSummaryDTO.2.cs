using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// One warehouse row. The amounts are nullable, and profit_per is text filled in at export,
    /// e.g. "25.00%".
    /// </summary>
    public class RptWholesaleProfitBranchSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        ///  销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }
    }
}
