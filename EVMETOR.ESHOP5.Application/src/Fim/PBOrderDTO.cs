/*
 * Order fields for PB sheets: a decimal-converter total plus memo and sup_name, which the FC order
 * lacks.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class PBOrderDTO
    {
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string memo { get; set; }
        public string sup_name { get; set; }
    }
}
