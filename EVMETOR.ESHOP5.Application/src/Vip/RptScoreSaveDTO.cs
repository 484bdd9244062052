/*
 * Row shape for the score-to-stored-value report. Property names match the column aliases of
 * RptScoreSaveAppService's query, and ope_date is serialized with EvmetorDateTimeConverter.
 * Columns without a property, such as flow_id, are not carried.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptScoreSaveDTO : BaseReportDTO
    {
        public string card_no { get; set; }
        public string card_name { get; set; }
        public decimal? acc_num { get; set; }
        public decimal? consum_amt { get; set; }
        public string oper_des { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ope_date { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string memo { get; set; }
    }
}
