/*
 * Holds one barcode-level row of the stock in/out summary. It has the same fields as
 * RptStockInOutSummaryDTO plus barcode, size and colour identifiers and names. In and out
 * quantities, average prices and amounts are nullable decimals, so absent figures stay null rather
 * than zero.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockInOutSummaryBarcodeDTO: BaseReportDTO 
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
        /// Dates go through EvmetorDateTimeConverter instead of the default Json.NET date
        /// handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// valid_date goes through the same converter as produce_date.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        public decimal? in_qty { get; set; }
        public decimal? in_avg_price { get; set; }
        public decimal? in_amt { get; set; }
        public decimal? out_qty { get; set; }
        public decimal? out_avg_price { get; set; }
        public decimal? out_amt { get; set; }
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
        /// <summary>
        /// These five fields, the barcode plus size and colour ids and names, are what set this row
        /// apart from RptStockInOutSummaryDTO.
        /// </summary>
        public string item_barcode { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public string color_id { get; set; }
        public string color_name { get; set; }
    }
}
