using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 分销活动门店业务DTO
    /// </summary>
    public class VipLsPlanBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名
        /// </summary>
        public string branch_name { get; set; }
    }
}
