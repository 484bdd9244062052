using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 杂项收入单查询
    /// </summary>
    public class RCOrderDTO
    {
        /// <summary>
        /// List row for receipt sheets; sheet_amt and oper_date go through the project's own JSON
        /// converters.
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// True once the sheet has been approved.
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 收款金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 收款员姓名
        /// </summary>
        public string confirm_manName { get; set; }

        public string memo { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

    }
}
