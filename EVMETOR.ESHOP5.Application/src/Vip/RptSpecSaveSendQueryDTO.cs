/*
 * Row type that RptSpecSaveSendQueryAppService is declared over, with property names matching the
 * column aliases of its query. In that query dec_num and last_num come back as 0 instead of null,
 * valid_amt is acc_num minus dec_num, and check_flag and card_status come back as display text
 * rather than codes.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveSendQueryDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? acc_num { get; set; }
        public decimal? real_num { get; set; }
        public decimal? dec_num { get; set; }
        public decimal? valid_amt { get; set; }
        public decimal? last_num { get; set; }
        /// <summary>
        /// last_date and ope_date go through EvmetorDateTimeConverter; start_date and end_date are
        /// strings taken from the query and are not converted.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? last_date { get; set; }


        public string check_flag { get; set; }
        public string check_items { get; set; }
        public string pay_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ope_date { get; set; }
        public string card_status { get; set; }
        public string mobile { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }
}
