/*
 * Carries one detail row of a plus-price plan: the item's sale and VIP prices, which may be
 * missing, its class and brand names, and its plus price and monthly and yearly limits. These
 * limit fields cannot be null, so an unset value reads as 0.
 */
using System;

using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员优惠方案明细
    /// </summary>
    [Serializable]
    public class PLDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? sale_price { get; set; }
        public decimal? vip_price {get;set;}
        public decimal plus_price {get;set;}
        public string item_clsname { get; set; }
        public string item_brandname { get; set; }
        public decimal limit_month_qty {get;set;}
        public decimal limit_month_consume { get; set; }
        public decimal limit_year_qty { get; set; }
        public decimal limit_year_consume { get; set; }
    }
}
