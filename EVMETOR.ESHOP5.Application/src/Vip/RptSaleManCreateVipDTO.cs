using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per salesperson and branch from the created-members report.
    /// </summary>
    public class RptSaleManCreateVipDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 营业员编码
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 创建会员数
        /// </summary>
        public int vipnums { get; set; }
    }
}
