/*
 * Holds one row of a VIP report: card and member identity, contact details, card type, sale and
 * discount amounts and operator name, plus the common fields inherited from BaseReportDTO.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipCanSumDTO : BaseReportDTO
    {
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? discount_amt { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
        /// <summary>
        /// birthday is read and written through EvmetorDateTimeConverter instead of Json.NET's
        /// default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string mobile { get; set; }
        public string oper_name { get; set; }
    }


}
