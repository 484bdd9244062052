/*
 * Extends BaseItemDTO with the item fields a retail sheet uses. It is a subset of SOItemDTO,
 * without origin, presell quantity, untaxed income, send amount or cost values. Only base_price
 * and sale_price carry EvmetorDecimalConverter. The other decimals have no property-level
 * converter.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class SSItemDTO : BaseItemDTO
    {
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? base_price { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string main_supcust { get; set; }

      
        public int? package_ratio { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? total_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? orgi_amt { get; set; }
    }
}
