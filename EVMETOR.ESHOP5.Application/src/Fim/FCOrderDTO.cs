/*
 * Adds a nullable sheet total, serialized through the project's decimal JSON converter.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class FCOrderDTO
    {
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
    }
}
