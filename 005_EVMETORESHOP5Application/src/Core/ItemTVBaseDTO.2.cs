using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 商品基础类，供图片、视屏等继承
    /// </summary>
    public class ItemTVBaseDTO : BaseItemDTO
    {
        /// <summary>
        /// L2会员价
        /// </summary>
        public decimal vip_price { get; set; }
        /// <summary>
        /// L1会员价
        /// </summary>
        public decimal vip_price2 { get; set; }
        /// <summary>
        /// L3会员价
        /// </summary>
        public decimal vip_price3 { get; set; }
        /// <summary>
        /// L4会员价
        /// </summary>
        public decimal vip_price4 { get; set; }
        /// <summary>
        /// L5会员价
        /// </summary>
        public decimal vip_price5 { get; set; }
    }
}
