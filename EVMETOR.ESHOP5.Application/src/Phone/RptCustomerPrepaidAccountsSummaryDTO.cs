namespace EVMETOR.ESHOP5.Application.Phone
{
    using EVMETOR.ESHOP5.Application.Core;

    /// <summary>
    /// 客户预存款统计DTO
    /// </summary>
    public class RptCustomerPrepaidAccountsSummaryDTO : BasePhoneReportDTO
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
        /// 已收金额
        /// </summary>
        public decimal? already_amt { get; set; }

        /// <summary>
        /// 已冲金额
        /// </summary>
        public decimal? already_amt2 { get; set; }
    }
}
