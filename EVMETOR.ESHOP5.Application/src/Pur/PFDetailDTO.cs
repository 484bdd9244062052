/*
 * Carries a detail line's old and new prices as nullable decimals, each serialized to JSON through
 * EvmetorDecimalConverter, on top of the base business detail fields.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class PFDetailDTO : BaseBusinessDetailDTO
    {
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? old_price { set; get; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? new_price { set; get; }

    }
}
