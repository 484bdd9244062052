using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 面料服装基础信息业务列表项传输对象
    /// </summary>
    public class ClothFabricListDTO : BaseEntityDTO
    {
        /// <summary>
        /// 面料编码
        /// </summary>
        public string fabric_id { get; set; }
        /// <summary>
        /// 面料名称
        /// </summary>
        public string fabric_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 操作员ID
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
    }
}
