/*
 * Item DTO that extends the shared item base with a nullable sale_price and a product_area string.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class APItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 会员价
        /// </summary>
        public Nullable<decimal> sale_price { get; set; }

        /// <summary>
        /// 产区
        /// </summary>
        public string product_area { get; set; }
    }
}
