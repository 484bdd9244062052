/*
 * Carries one detail line of a document, extending the shared detail base with sale_price,
 * sale_total, large_qty, avg_rate, produce and expiry dates, stock type and product area. When
 * serialized with Newtonsoft.Json, the decimals go through EvmetorDecimalConverter and the two
 * dates through EvmetorDateTimeYMDConverter.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Every added member is nullable or a string, so a JSON payload that omits a field leaves it
    /// null rather than zero or a default date.
    /// </summary>
    public class APDetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sale_price { get; set; }

        /// <summary>
        /// 零售总金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sale_total { get; set; }
           
        /// <summary>
        /// 整件数
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> large_qty { get; set; }

        /// <summary>
        /// 含税均价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> produce_date { get; set; }

        /// <summary>
        /// 失效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> valid_date { get; set; }

        /// <summary>
        /// 库存类型
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 产区
        /// </summary>
        public string product_area { get; set; }
    }
}
