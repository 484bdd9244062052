using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发毛利分析表(门店汇总)的数据传输对象
    /// </summary>
    public class RptWholesaleProfitBranchSummaryDTO:BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 成本额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }

    }
}
