/*
 * Carries one row of a stored-value consumption report as flat properties on top of BaseReportDTO.
 * ope_date is written and read through EvmetorDateTimeConverter instead of Json.NET's default date
 * handling. consum_amt is a nullable decimal, so a missing value stays null instead of becoming
 * zero.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumQueryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string card_type { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string oper_branch_no { get; set; }
        public string oper_branch_name { get; set; }
        public decimal? consum_amt { get; set; }
        public string oper_des { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ope_date { get; set; }
        public string flow_no { get; set; }
        public string memo { get; set; }
    }
}
