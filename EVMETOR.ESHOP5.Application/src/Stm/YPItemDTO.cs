/*
 * Item record that extends the base item fields with a sale price, a product area and a bstock_qty
 * value.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class YPItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }

        public decimal? bstock_qty { get; set; }
    }
}
