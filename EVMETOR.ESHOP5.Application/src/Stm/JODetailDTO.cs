/*
 * Extends the partial detail DTO with retail and member prices, produce and valid dates, valid-day
 * count and two stock figures. When serialized with Newtonsoft.Json, the retail price goes through
 * the decimal converter and both dates through the year-month-day converter. The remaining
 * properties serialize as plain values.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JODetailDTO : BaseBusinessDetailDTO
    { 
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        public decimal? my_stock { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }
        /// <summary>
        /// 有效天数
        /// </summary>
        public decimal? valid_days { get; set; }
        /// <summary>
        /// 报损库存
        /// </summary>
        public decimal? stock_qty { get; set; }
    }
}
