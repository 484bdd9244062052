/*
 * Defines item-level data shapes for three bill kinds. TIItemDTO, TOItemDTO and DOItemDTO extend
 * BaseItemDTO with price fields plus either product_area or supplier fields. DOItemSelectDTO
 * stands alone: it declares its own item fields and four decimals that go through a custom JSON
 * converter. The types hold data only and have no behavior.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TIItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
        public string product_area { get; set; }
    }
    public  class TOItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
        public string product_area { get; set; }
    }
    public  class DOItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
        public decimal? base_price { get; set; }
        public string sup_name { get; set; }
    }

    public class DOItemSelectDTO
    {
        public string item_no { get; set; }
        
        public string item_subno { get; set; }
        
        public string item_name { get; set; }
        
        public string unit_no { get; set; }
        public string sup_name { get; set; }
        
        public string item_size { get; set; }
        
        public string item_rem { get; set; }
        
        /// <summary>
        /// Only these four decimals use the custom converter. The sale_price and base_price
        /// properties on the three classes above get Json.NET's default handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? stock_qty { get; set; }
        
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? spec { get; set; }
    }
}
