using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per salesperson, month and commission number; ladder_flag holds the display text
    /// built by the query, not the stored code.
    /// </summary>
    public class RptSaleManDeductSumDTO: BaseReportDTO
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
        /// 是否按阶梯计算
        /// </summary>
        public string ladder_flag { get; set; }
        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal ? deduct_amt { get; set; }
        /// <summary>
        /// 提成名称
        /// </summary>
        public string deduct_name { get; set; }
    }
}
