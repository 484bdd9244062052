using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 已发放凭证业务DTO
    /// </summary>
    public class VipLsSendCertDTO : BaseEntityDTO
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
        /// <summary>
        /// 发放单数
        /// </summary>
        public decimal? send_num { get; set; }
    }
}
