using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货退出单-单据检索用DTO
    /// </summary>
    public class RTOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sup_name { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sub_amt { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sub_amt_after { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sub_amt_before { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string @operator { get; set; }
        public string oper_name { get; set; }

        /// <summary>
        /// 合同号
        /// </summary>
        public string cons_no { get; set; }
        public string memo { get; set; }
        public string sheet_sta { get; set; }
        public string finish_flag { get; set; }

        /// <summary>
        /// 是否在途 0不在途 1 服装上货在途
        /// </summary>
        public int entry_type { get; set; }
        public int item_count { get; set; }
    }
}
