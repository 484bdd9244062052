using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// One transfer sheet row. Quantity and amount are net values, so they are negative when DO
    /// lines outweigh DI lines.
    /// </summary>
    public class RptDcmSheetSummaryMDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 配货单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 配货方店名
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 配赠方店名
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 单据日期
        /// </summary>
        public string work_date { get; set; }

        /// <summary>
        /// 配送数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 配送金额
        /// </summary>
        public decimal? sub_amt { get; set; }
    }
}
