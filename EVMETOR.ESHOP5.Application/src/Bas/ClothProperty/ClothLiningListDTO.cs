using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 吊牌厚度list类，用于在grid中显示
    /// </summary>
    public class ClothLiningListDTO : BaseEntityDTO
    {
        /// <summary>吊牌厚度编码
        /// 
        /// </summary>
        public string lining_id { get; set; }

        /// <summary>吊牌厚度名称
        /// 
        /// </summary>
        public string lining_name { get; set; }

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
