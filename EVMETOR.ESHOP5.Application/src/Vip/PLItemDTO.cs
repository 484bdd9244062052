/*
 * Extends the base item DTO with an optional sale price and VIP price and with the item's class
 * and brand names.
 */
using System;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    [Serializable]
    public class PLItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
        public string item_clsname { get; set; }
        public string item_brandname { get; set; }
    }
}
