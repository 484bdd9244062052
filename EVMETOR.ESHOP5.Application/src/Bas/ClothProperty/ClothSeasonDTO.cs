using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 季节数据传输主类
    /// </summary>
    public partial class ClothSeasonDTO : BaseEntityDTO
    {
        /// <summary>
        /// 季节码
        /// </summary>
        public string season_id { get; set; }


        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }


        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }


        /// <summary>
        /// 操作员ID
        /// </summary>
        public string oper_id { get; set; }


        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_name { get; set; }


        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }

    }
}
