/*
 * Holds the header of one sheet as plain properties serialized by Newtonsoft.Json: its number,
 * approval flag, branch, operator, confirmer, status and memo. Unlike the detail DTO, it has no
 * base class.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class PDOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sup_name { get; set; }

        /// <summary>
        /// Only sheet_amt and oper_date use custom converters, and every other property takes
        /// Newtonsoft.Json's default handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_status { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string audit_status { get; set; }
    }
}
