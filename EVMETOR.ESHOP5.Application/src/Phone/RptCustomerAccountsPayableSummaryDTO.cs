namespace EVMETOR.ESHOP5.Application.Phone
{
    using EVMETOR.ESHOP5.Application.Core;

    /// <summary>
    /// 客户欠款统计DTO
    /// </summary>
    public class RptCustomerAccountsPayableSummaryDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 客户编号
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal? should_amt { get; set; }

        /// <summary>
        /// 未结算金额
        /// </summary>
        public decimal? no_pay_amt { get; set; }
    }
}
