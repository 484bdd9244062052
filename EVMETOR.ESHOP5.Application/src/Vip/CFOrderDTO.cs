/*
 * Flat row describing one CF sheet in a list. When serialized with Newtonsoft.Json, sheet_amt goes
 * through EvmetorDecimalConverter and oper_date through EvmetorDateTimeConverter. All other
 * properties use default serialization.
 */
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CFOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string sup_name { get; set; }
    }
}
