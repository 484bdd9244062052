/*
 * Extends BaseItemDTO with a nullable sale price and a product area string.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class PDItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
        public string product_area { get; set; }
    }
}
