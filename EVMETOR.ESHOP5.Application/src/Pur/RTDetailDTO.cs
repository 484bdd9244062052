/*
 * A detail-line DTO extending BaseFSBusinessDetailDTO that carries nullable quantities, prices and
 * year-month-day dates, plus string and int display fields. Every property is nullable or a
 * string, so any of them may be absent after deserialization.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货退出单-明细对象DTO
    /// </summary>
    public class RTDetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// Nullable decimal amounts here go through EvmetorDecimalConverter and the two dates
        /// through EvmetorDateTimeYMDConverter. Their JSON text form is therefore set by those
        /// converters, not by Newtonsoft.Json's own formatting.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期至
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_large_qty { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_real_qty { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_price { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_send_qty { get; set; }

        /// <summary>
        /// 出库种类 0 销售 2借出  3 损溢 6 商配 
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// valid_days has no JsonConverter attribute, unlike the decimal fields above, so the
        /// Evmetor converter is not applied to it.
        /// </summary>
        public decimal? valid_days { get; set; }

        public string place_no { get; set; }

        public string place_name { get; set; }

        public string product_area { get; set; }

        //品牌名称
        public string item_brandname { get; set; }

        //分类名称
        public string item_clsname { get; set; }

        //包装比
        public int? package_ratio { get; set; }


        /// <summary>
        /// pf_price, like valid_days, is a nullable decimal without a JsonConverter attribute.
        /// </summary>
        public decimal? pf_price { get; set; }
    

    }
}
