/*
 * Describes one stock-count ledger line, adding prices, quantities, dates, stock figures and
 * location to the shared detail base. Some members carry Newtonsoft JSON converter attributes, so
 * those values are written and read through the project's own converters rather than the default
 * handling.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 盘点台帐-Detail
    /// </summary>
    public class CHDetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// Only sale_price, sale_total, large_qty and avg_rate use the custom decimal converter.
        /// my_stock, other_stock, vip_price and valid_days serialize with Newtonsoft defaults.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? large_qty { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// produce_date and valid_date use the YMD date converter, not the full date-time converter
        /// used for oper_date in the order DTO.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        public string stock_type { get; set; }

        public decimal? my_stock { get; set; }

        public decimal? other_stock { get; set; }

        public string product_area { get; set; }

        public decimal? vip_price { get; set; }

        /// <summary>
        /// valid_days is a nullable decimal, not an integer, so fractional values pass through
        /// unchanged.
        /// </summary>
        public decimal? valid_days { get; set; }
        /// <summary>
        /// 货位编号
        /// </summary>
        public string place_no { get; set; }

        /// <summary>
        /// 货位名称
        /// </summary>
        public string place_name { get; set; }
    }
}
