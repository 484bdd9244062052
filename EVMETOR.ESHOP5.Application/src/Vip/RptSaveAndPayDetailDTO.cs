using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per detail line from the stored-value detail report.
    /// </summary>
    public class RptSaveAndPayDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 储值还是消费
        /// </summary>
        public string oper_type { get; set; }
        /// <summary>
        /// 流水单号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }
    }
}
