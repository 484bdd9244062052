/*
 * Item row for adding goods to a stock-count ledger, adding a retail price and product_area to the
 * shared item base.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 盘点台账-添加商品-Item
    /// </summary>
    public class CHItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }
    }
}
