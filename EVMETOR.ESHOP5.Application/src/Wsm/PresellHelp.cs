using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 预售辅助
    /// </summary>
    public class PresellHelp
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public String item_no { get; set; }
        /// <summary>
        /// 预售数量
        /// </summary>
        public Decimal? presell_qty { get { return _presell_qty; } set { _presell_qty = value; } }
        /// <summary>
        /// Starts at 0 rather than null, so an item with no presale figure reads as zero; a caller
        /// can still set it to null explicitly.
        /// </summary>
        private Decimal? _presell_qty = 0;
    }
}
