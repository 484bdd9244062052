using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 年份组数据传输对象
    /// </summary>
    public class AgeGroupDTO : BaseEntityDTO
    {
        /// <summary>年代编码
        /// 
        /// </summary>
        public string age_id { get; set; }

        /// <summary>年代名称
        /// 
        /// </summary>
        public string age_name { get; set; }

        /// <summary>备注
        /// 
        /// </summary>
        public string memo { get; set; }

        /// <summary>最后操作人代码
        /// 
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>最后操作人姓名
        /// 
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>操作日期
        /// 
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
    }
}
