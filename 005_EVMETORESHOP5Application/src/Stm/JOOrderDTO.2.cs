using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One JO sheet as sent to the client. The nullable sheet_amt and oper_date go through the
    /// converters named on them, not the serializer's default formatting.
    /// </summary>
    public class JOOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_name { get; set; }
        public string sup_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_status { get; set; }
        public string confirm_manName { get; set; } //验货员名字
        public string memo { get; set; }
        public string reason_no { get; set; }
        public string reason_name { get; set; }
        public string audit_status { get; set; }
    }
}
