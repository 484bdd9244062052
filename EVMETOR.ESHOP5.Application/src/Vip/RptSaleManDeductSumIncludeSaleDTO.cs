using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// sum_deduct_amt is deduct_amt plus sale_deduct_amt with NULL counted as 0, e.g. 120.00 plus
    /// no personal commission gives 120.00.
    /// </summary>
    public class RptSaleManDeductSumIncludeSaleDTO : BaseReportDTO
    {
        /// <summary>
        /// 导购编号
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 导购名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 月(年月)
        /// </summary>
        public string month_date { get; set; }
        /// <summary>
        /// 提成单号
        /// </summary>
        public string deduct_no { get; set; }

        /// <summary>
        /// 本月导购个人提成
        /// </summary>
        public decimal? sale_deduct_amt { get; set; }

        /// <summary>
        /// 导购提成统计
        /// </summary>
        public decimal? deduct_amt { get; set; }

        /// <summary>
        /// 导购提成合计
        /// </summary>
        public decimal? sum_deduct_amt { get; set; }
        /// <summary>
        /// 提成名称
        /// </summary>
        public string deduct_name { get; set; }
    }
}
