/*
 * Holds one row of a special stored-value report: card and member identity, branch, accumulated,
 * real, deducted, valid and last quantities, check settings, payment name, card status, mobile and
 * validity range. Its properties are the same as those of RptSpecSaveSendQueryDTO, so they line up
 * with the column aliases of the query in RptSpecSaveSendQueryAppService. last_date and ope_date
 * use EvmetorDateTimeConverter, while start_date and end_date stay strings.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumSaveQueryDTO : BaseReportDTO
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
