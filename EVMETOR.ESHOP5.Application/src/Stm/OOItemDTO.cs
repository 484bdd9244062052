/*
 * Extends BaseItemDTO with a nullable retail price and a product_area string that the OO sheets
 * carry.
 */
using System;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class OOItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public Nullable<decimal> sale_price { get; set; }
        /// <summary>
        /// 商品归属
        /// </summary>
        public string product_area { get; set; }
    }
}
