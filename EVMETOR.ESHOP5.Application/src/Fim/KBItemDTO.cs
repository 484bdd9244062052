using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 调价明细DTO
    /// </summary>
    public class KBItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 原进价
        /// </summary> 
        public decimal? old_price { get; set; }
        /// <summary>
        /// 新进价
        /// </summary>
        public decimal? new_price { get; set; }

        /// <summary>
        /// 差价
        /// </summary>
        public decimal? price_balance { get; set; }
    }
}
