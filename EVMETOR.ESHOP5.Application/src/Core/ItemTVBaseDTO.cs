using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    public class ItemTVBaseDTO : BaseItemDTO
    {
        /// <summary> vip价格 </summary>
        public decimal vip_price { get; set; }
        /// <summary> vip价格2 </summary>
        public decimal vip_price2 { get; set; }
        /// <summary> vip价格3 </summary>
        public decimal vip_price3 { get; set; }
        /// <summary> vip价格4 </summary>
        public decimal vip_price4 { get; set; }
        /// <summary> vip价格5 </summary>
        public decimal vip_price5 { get; set; }
    }
}
