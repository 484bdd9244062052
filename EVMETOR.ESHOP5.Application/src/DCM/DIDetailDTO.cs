using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// A detail line on a DI document. Beyond the AP detail fields it carries the original inbound
    /// quantities, shelf life, storage place and class and brand names. It has no whole-case count
    /// field.
    /// </summary>
    public class DIDetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sale_price { get; set; }

        /// <summary>
        /// 零售总金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sale_total { get; set; }
       
        /// <summary>
        /// 含税均价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> produce_date { get; set; }

        /// <summary>
        /// 失效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> valid_date { get; set; }

        /// <summary>
        /// 库存类型
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 产区
        /// </summary>
        public string product_area { get; set; }
        
        /// <summary>
        /// 原进货数量（负数）
        /// </summary>
        public Nullable<decimal> org_qty { get; set; }

        /// <summary>
        /// 原进货件数（负数）
        /// </summary>
        public Nullable<decimal> org_large_qty { get; set; }

        /// <summary>
        /// 保质天数
        /// </summary>
        public Nullable<decimal> valid_days { get; set; }

        /// <summary>
        /// 位置編碼
        /// </summary>
        public string place_no { get; set; }

        /// <summary>
        /// 位置名称
        /// </summary>
        public string place_name { get; set; }

        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        public decimal? buy_qty { get; set; }

        public decimal? buy_fee { get; set; }

        public decimal? sale_fee { get; set; }
    }

}
