using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Item lookup row used when picking goods for an RI line. Its field names match RIDetailDTO so
    /// a picked item can fill a line by name. Only base_price and sale_price use the decimal
    /// converter; vip_price uses the default one, so its JSON format may differ from the same field
    /// on a detail line.
    /// </summary>
    public class RIItemDTO : Core.BaseItemDTO
    {
        /// <summary>
        /// 采购价（含税价）
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? base_price { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 商品类别编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 产地名称
        /// </summary>
        public string product_area { get; set; }
        /// <summary>
        /// 条装系数
        /// </summary>
        public int? package_ratio { get; set; }
        /// <summary>
        /// 参考会员价
        /// </summary>
        public decimal? vip_price { get; set; }
    }
}
