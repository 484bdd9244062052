/*
 * Report row for a VIP sale history query, one sale per row, with card, member, flow number, date,
 * quantity and amount.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleQueryHisDTO : BaseReportDTO
    {
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string flow_no { get; set; }
        /// <summary>
        /// Json.NET reads and writes oper_date through EvmetorDateTimeConverter instead of its
        /// default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
    }
}
