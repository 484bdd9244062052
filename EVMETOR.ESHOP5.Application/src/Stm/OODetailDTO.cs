/*
 * Detail-row DTO for OO sheets, built on BaseFSBusinessDetailDTO. It adds retail price and retail
 * total, moving average cost, produce and valid dates, stock type, own and other stock, product
 * area, member price and valid days. sale_price and sale_total share their names with the fields
 * of the columns that OOGridColumnCtrl adds.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Decimals go through EvmetorDecimalConverter, but only for sale_price, sale_total and
    /// avg_rate. produce_date and valid_date go through the YMD converter. my_stock, other_stock,
    /// vip_price and valid_days have no converter attribute and serialize with Newtonsoft.Json
    /// defaults. stock_type is a string, so its codes are compared as text.
    /// </summary>
    public class OODetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public Nullable<decimal> sale_price { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public Nullable<decimal> sale_total { get; set; }
        /// <summary>
        /// 移动平均进价
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public Nullable<decimal> avg_rate { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> produce_date { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> valid_date { get; set; }
        /// <summary>
        /// 库存类型(5,普通商品  7，供应链)
        /// </summary>
        public string stock_type { get; set; }
        /// <summary>
        /// 本厂库存
        /// </summary>
        public Nullable<decimal> my_stock { get; set; }
        /// <summary>
        /// 异厂库存
        /// </summary>
        public Nullable<decimal> other_stock { get; set; }
        /// <summary>
        /// 商品归属
        /// </summary>
        public string product_area { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public Nullable<decimal> vip_price { get; set; }
        /// <summary>
        /// 商品有效天数
        /// </summary>
        public Nullable<decimal> valid_days { get; set; }
    }
}
