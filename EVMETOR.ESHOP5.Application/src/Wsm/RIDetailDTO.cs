using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Detail line of an RI sheet. Decimal and date fields go through the shared converters so JSON
    /// output keeps one format; base_price and valid_days have no converter and serialize with the
    /// Newtonsoft defaults. The orgi_* fields hold the values before the line was changed, kept
    /// next to the current ones so the two can be compared. Nothing here checks that amounts equal
    /// price times quantity; any fields left unset stay null rather than zero.
    /// </summary>
    public class RIDetailDTO : Core.BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 参考会员价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? vip_price { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? valid_price { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 实收数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 实收金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 库存类别
        /// </summary>
        public string stock_type { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? num1 { get; set; }

        /// <summary>
        /// 总数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? total_qty { get; set; }
        /// <summary>
        /// 原价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_price { get; set; }
        /// <summary>
        /// 原价金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_amt { get; set; }
        /// <summary>
        /// 原大单位数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_large_qty { get; set; }
        /// <summary>
        /// 原实收数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_real_qty { get; set; }
        /// <summary>
        /// 原赠送数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_send_qty { get; set; }
        /// <summary>
        /// 商品类别编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 商品品牌代码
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
        /// 产地
        /// </summary>
        public string product_area { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 采购价（含税价）
        /// </summary>
        public decimal? base_price { get; set; }
        /// <summary>
        /// 有效天数
        /// </summary>
        public decimal? valid_days { get; set; }
        /// <summary>
        /// 产地代码
        /// </summary>
        public string place_no { get; set; }
        /// <summary>
        /// 产地名称
        /// </summary>
        public string place_name { get; set; }
        /// <summary>
        /// 条装系数
        /// </summary>
        public int? package_ratio { get; set; }
    }
}
