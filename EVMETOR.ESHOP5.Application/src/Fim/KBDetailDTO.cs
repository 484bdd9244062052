using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 调价 明细
    /// </summary>
    public class KBDetailDTO : BaseBusinessDetailDTO
    {    /// <summary>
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
        /// <summary>
        /// 当前库存
        /// </summary>
        public decimal? kb_qty { get; set; }

        /// <summary>
        /// 差价金额
        /// </summary>
        public decimal? kb_amt { get; set; }
    }
}
