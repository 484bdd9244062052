/*
 * Describes one plan sheet in listings: its name and dates, operator, confirmation, stop state and
 * memo. Every date here uses EvmetorDateTimeConverter for JSON, and approval is exposed both as
 * the raw approve_flag text and as a derived read-only flag.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    [Serializable]
    public class PLOrderDTO : EVMETOR.ESHOP5.Application.Core.BaseBusinessOrderDTO
    {
        public string plan_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? start_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? confirm_date { get; set; }
        public string confirm_manName { get; set; }
        public string approve_flag { get; set; }
        public bool approved
        {
            // approved is true only when approve_flag is exactly "1". A null or empty value, or
            // any other text such as "0", yields false.
            get { return string.IsNullOrEmpty(approve_flag) ? false : approve_flag == "1" ? true : false; }
        }

        /// <summary>
        /// 终止标志
        /// </summary>
        public string stop_flag { get; set; }
        /// <summary>
        /// 终止时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? stop_date { get; set; }
        public string memo { get; set; }
    }
}
