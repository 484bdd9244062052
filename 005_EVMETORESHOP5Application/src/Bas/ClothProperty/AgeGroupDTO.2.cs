using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 年龄组
    /// </summary>
    public class AgeGroupDTO : BaseEntityDTO
    {
        /// <summary>
        ///编号 
        /// </summary> 
        public String age_id { get; set; }

        /// <summary>
        ///名称 
        /// </summary> 
        public String age_name { get; set; }

        /// <summary>
        ///备注 
        /// </summary> 
        public String memo { get; set; }

        /// <summary>
        ///操作员 
        /// </summary> 
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        ///操作日期 
        /// </summary> 
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
    }
}
