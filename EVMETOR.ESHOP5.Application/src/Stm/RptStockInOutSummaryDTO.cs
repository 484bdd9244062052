/*
 * Holds one item-level row of the stock in/out summary. Alongside the in and out quantities,
 * average prices, amounts and stock quantity, it carries descriptive item, component, class,
 * brand, supplier and season fields. Its two dates are serialized through
 * EvmetorDateTimeConverter.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockInOutSummaryDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
                
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string c_item_no { get; set; }
        public string c_item_subno { get; set; }
        public string c_item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        /// <summary>
        /// Serialized through EvmetorDateTimeConverter, the same as the barcode row.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// valid_date also goes through EvmetorDateTimeConverter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        public decimal? in_qty { get; set; }
        public decimal? in_avg_price { get; set; }
        public decimal? in_amt { get; set; }
        public decimal? out_qty { get; set; }
        public decimal? out_avg_price { get; set; }
        public decimal? out_amt { get; set; }
        /// <summary>
        /// stock_qty appears here and in the barcode row but not in the class or brand rows.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string year_no { get; set; }
        public string season_name { get; set; }
    }
}
