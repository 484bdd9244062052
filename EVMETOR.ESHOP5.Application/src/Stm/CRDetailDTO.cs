using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock-check detail row. The three dates use the year-month-day converter, so JSON carries
    /// them without a time of day.
    /// </summary>
    public class CRDetailDTO : Core.BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 盘点日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? check_date { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? qty { get; set; }

        /// <summary>
        /// 盘点数量
        /// </summary>
        public decimal? recheck_qty { get; set; }

        /// <summary>
        /// 出货区
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_total { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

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

        /// <summary>
        /// 有效天数
        /// </summary>
        public decimal? valid_days { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        
        /// <summary>
        /// 配货差异数
        /// </summary>
         public decimal? cr_stock_qty { get; set; }

        public System.Collections.Generic.List<SizeDTO> size_group { get; set; }

        public System.Collections.Generic.List<BarcodeDTO> barcode_group { get; set; }
 
    }
}
