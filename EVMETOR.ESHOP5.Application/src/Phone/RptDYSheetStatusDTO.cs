namespace EVMETOR.ESHOP5.Application.Phone
{
    using EVMETOR.ESHOP5.Application.Core;

    /// <summary>
    /// 调拨单在途明细DTO
    /// </summary>
    public class RptDYSheetStatusDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 调入机构
        /// </summary>
        public string branch { get; set; }

        /// <summary>
        /// 调出机构
        /// </summary>
        public string dbranch { get; set; }

        /// <summary>
        /// 调拨单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 执行标记
        /// </summary>
        public string in_flag { get; set; }
    }
}
