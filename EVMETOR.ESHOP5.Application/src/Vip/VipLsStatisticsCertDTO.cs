using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 统计凭证业务DTO
    /// </summary>
    public class VipLsStatisticsCertDTO : BaseEntityDTO
    {
        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 凭证号前缀
        /// </summary>
        public string cert_code { get; set; }
        /// <summary>
        /// 凭证类型
        /// </summary>
        public string cert_type { get; set; }
        /// <summary>
        /// 凭证金额
        /// </summary>
        public decimal? cert_amt { get; set; }
    }
}
