using System;

using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report row pairing an order with a customer's service and environment scores. The scores are
    /// held as strings.
    /// </summary>
    public class RptVipPJQueryForEnvironmentAndServeDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string sale_man { get; set; }
        public string sale_man_name { get; set; }
        public string orderno { get; set; }
        /// <summary>
        /// order_date and oper_date are serialized through EvmetorDateTimeConverter rather than
        /// Newtonsoft's default date format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime order_date { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string score_sve { get; set; }
        public string score_env { get; set; }
        public string adultscontent { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
        public string oper_man { get; set; }
        public string opertel { get; set; }
    }
}
