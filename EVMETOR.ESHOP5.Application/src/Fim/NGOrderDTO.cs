/*
 * Summary DTO passed as the third type argument of BaseSheetAppService by NGAppService. It has the
 * same fields as LYOrderDTO, and custom JSON converters format sheet_amt and oper_date.
 */
using EVMETOR.ESHOP5.Common;
using System;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class NGOrderDTO
    {
        public string sheet_no { get; set; }

        public bool approved { get; set; }

        public string branch_name { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        public string oper_name { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string confirm_manName { get; set; }

        public string memo { get; set; }

        public string sup_name { get; set; }
    }
}
