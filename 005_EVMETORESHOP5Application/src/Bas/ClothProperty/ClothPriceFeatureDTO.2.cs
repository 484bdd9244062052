using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// List shape for price features, with the same fields as the detail DTO below.
    /// </summary>
    public class ClothPriceFeatureDTO : BaseEntityDTO
    {
        public string price_feature_id { get; set; }
        public string price_feature_name { get; set; }
        public string memo { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
    }

    public class ClothPriceFeatureDetailDTO : BaseEntityDTO
    {
        public string price_feature_id { get; set; }
        public string price_feature_name { get; set; }
        public string memo { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// Both price-feature DTOs use this date converter, unlike the fabric detail DTO.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
    }
}
