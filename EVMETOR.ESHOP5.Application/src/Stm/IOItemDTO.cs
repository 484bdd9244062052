/*
 * Extends BaseItemDTO with a nullable sale price and a product_area string.
 */
using System;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class IOItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public Nullable<decimal> sale_price { get; set; }
        public string product_area { get; set; }
    }
}
