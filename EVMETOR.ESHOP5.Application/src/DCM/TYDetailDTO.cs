/*
 * Defines a row of a TY detail grid on top of the shared base detail DTO, adding sale price, sale
 * total, rate, production and validity dates, barcode, stock type, product area and VIP price.
 * Most decimals and both dates go through custom Newtonsoft converters when serialized.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
   public class TYDetailDTO : BaseBusinessDetailDTO
    {
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        public string item_barcode { get; set; }

        public string stock_type { get; set; }

        public string product_area { get; set; }
        
        /// <summary>
        /// Unlike the other decimals here, vip_price has no converter attribute, so Json.NET
        /// serializes it with its default decimal handling.
        /// </summary>
        public decimal? vip_price { get; set; }
    }
}
