using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// ClothProperty
    /// 价格特征数据传输对象
    /// </summary>
    public class ClothPriceFeatureDTO : BaseEntityDTO
    {
        /// <summary>
        /// 价格特征码
        /// </summary>
        public string price_feature_id { get; set; }


        /// <summary>
        /// 价格特征名称
        /// </summary>
        public string price_feature_name { get; set; }


        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }


        /// <summary>
        /// 操作员ID
        /// </summary>
        public string oper_id { get; set; }


        /// <summary>
        /// 操作人名称
        /// </summary>
        public string oper_name { get; set; }


        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }

    }
}
