using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using Evmetor.Common.Attributes;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One member per row with total spent, member type and contact details.
    /// </summary>
    public class RptVipSaleQueryVipSumDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string type_name { get; set; }
        /// <summary>
        /// Filled from the SUM column, so the name must stay sale_money.
        /// </summary>
        public decimal? sale_money { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string mobile { get; set; }
        public string oper_name { get; set; }
        public string sale_name { get; set; }
        public string branch_name { get; set; }
    }
}
