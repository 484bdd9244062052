/*
 * Flat row for listing MM orders: sheet number, approval flag, branch, people, status and memo.
 * sheet_amt is written through EvmetorDecimalConverter and oper_date through
 * EvmetorDateTimeConverter. There is no logic; every member is an auto-property.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class MMOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        public string order_man { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string order_status { get; set; }
        public string memo { get; set; }
    }
}
