/*
 * Adds a nullable new price to the base item fields, with no custom JSON converter.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class PFItemDTO : BaseItemDTO
    {
        public decimal? new_price { set; get; }

    }
}
