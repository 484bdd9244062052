using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    public class ClothLiningListDTO : BaseEntityDTO
    {
        public string lining_id { get; set; }
        public string lining_name { get; set; }

        public string memo { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// The list's date uses the custom JSON converter; the detail DTO keeps default
        /// serialization.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
    }
}
