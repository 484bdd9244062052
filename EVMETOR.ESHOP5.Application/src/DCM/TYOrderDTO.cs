/*
 * Holds one summary row of a TY order list: sheet number, approval state, branches, supplier,
 * amount, operator, order status and confirmation details.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TYOrderDTO
    {
        public string sheet_no { get; set; }

        public bool approved { get; set; }

        /// <summary>
        /// 订货门店
        /// </summary>
        public string branch_name { get; set; }
        //送货门店
        public string d_branch_name { get; set; }

        public string sup_name { get; set; }

        /// <summary>
        /// Only the sheet amount and the operator date use custom converters. All other fields use
        /// default Json.NET serialization.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        public string oper_name { get; set; }

        /// <summary>
        /// Unlike the date-only converter on the detail DTO, this uses the full date-time
        /// converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string order_status { get; set; }

        public string in_flag { get; set; }//是否逐笔确认

        public string confirm_manName { get; set; }

        public string memo { get; set; }
    }
}
