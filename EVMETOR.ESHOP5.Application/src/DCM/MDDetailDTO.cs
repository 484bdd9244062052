/*
 * Carries one order line's nullable prices, quantities, stock figures, dates and place codes on
 * top of the base detail fields, for JSON exchange through Newtonsoft.Json.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Line of a direct-delivery order; the decimal and date attributes control how Newtonsoft.Json
    /// writes these values, with produce_date and valid_date written as year-month-day.
    /// </summary>
    public class MDDetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// Each field is nullable, so an unset price or quantity stays null instead of defaulting
        /// to 0.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? large_qty { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// From here on no converter is attached, so valid_days, my_stock, other_stock and
        /// vip_price use Newtonsoft's default decimal format, unlike the four amounts above.
        /// </summary>
        public decimal? valid_days { get; set; }
        public string stock_type { get; set; }
        public decimal? my_stock { get; set; }
        public decimal? other_stock { get; set; }
        public string product_area { get; set; }
        public decimal? vip_price { get; set; }
        public string place_no { get; set; }
        public string place_name { get; set; }

    }
}
