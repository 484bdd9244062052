using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Runtime.Serialization;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 商品组内商品信息
    /// </summary>
    public class ItemShowListDTO : BaseEntityDTO
    {
        /// <summary>
        /// 商品组id
        /// </summary>
        [DataMember]
        public decimal group_id { get; set; }

        /// <summary>
        /// 商品id
        /// </summary>
        [DataMember]
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [DataMember]
        public string item_name { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        [DataMember]
        public string item_picture { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        [DataMember]
        public string unit_no { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        [DataMember]
        public Nullable<decimal> sale_price { get; set; }

        /// <summary>
        /// 会员价标识
        /// </summary>
        [DataMember]
        public string vip_priceid { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        [DataMember]
        public decimal vip_price { get; set; }

    }
}
