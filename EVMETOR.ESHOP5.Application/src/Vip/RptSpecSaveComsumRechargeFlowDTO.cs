/*
 * Carries one row of a consumption and recharge flow report. Beyond the consumption fields it adds
 * the payment way, a rate, the real amount and a salesperson name. consum_amt, rate and real_amt
 * are nullable decimals, so absent values stay null. ope_date goes through
 * EvmetorDateTimeConverter when serialized with Json.NET.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumRechargeFlowDTO : BaseReportDTO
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
        public string pay_way { get; set; }
        public decimal? rate { get; set; }
        public decimal? real_amt { get; set; }
        public string sale_name { get; set; }
        public string oper_des { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ope_date { get; set; }
        public string flow_no { get; set; }
        public string memo { get; set; }
    }
}
