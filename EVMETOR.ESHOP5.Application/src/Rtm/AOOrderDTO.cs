/*
 * Summary row for one AO sheet in a list: number, approval state, branch, amount, operator, date,
 * confirming operator and memo.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rtm{
    public class AOOrderDTO
    {
            public string sheet_no { get; set; }
            public bool approved { get; set; }
            public string branch_name { get; set; }
            /// <summary>
            /// sheet_amount and oper_date are serialized through the custom decimal and date JSON
            /// converters.
            /// </summary>
            [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
            public decimal? sheet_amount { get; set; }
            public string oper_name { get; set; }
            [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
            public DateTime? oper_date { get; set; }
            public string confirm_manName { get; set; }
            public string memo { get; set; }
    }
}
