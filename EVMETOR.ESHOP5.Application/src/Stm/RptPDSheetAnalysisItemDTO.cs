/*
 * Holds one item line of the stock-count analysis. Each line gives sheet, operator, item,
 * quantity, amount, category, brand, date, colour, size and season fields.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The properties are the report columns. in_amt, sale_amt, salePrice and inPrice are shown or
    /// hidden by RptPDSheetAnalysisItemGridColumnCtrl, depending on price rights.
    /// </summary>
    public class RptPDSheetAnalysisItemDTO : BaseReportDTO
    {


        public string branch_no { get; set; }//门店编号
        public string branch_name { get; set; }//门店名称
        public string sheet_no { get; set; }//单据号
        public string confirm_man { get; set; }//操作员	
        public string confirm_name { get; set; }//操作员	
        public string item_no { get; set; }//商品条码
        public string item_subno { get; set; }//商品编码
        public string item_size { get; set; }//商品规格
        public string item_name { get; set; }//商品名称
        /// <summary>
        /// stock_qty, check_qty and balance_qty are the per-line book, counted and surplus or
        /// shortage quantities that the branch report sums.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public decimal? check_qty { get; set; }
        public decimal? balance_qty { get; set; }
        public string process_status { get; set; }
        /// <summary>
        /// in_amt and sale_amt are the surplus or shortage amounts at purchase price and at sale
        /// price.
        /// </summary>
        public decimal? in_amt { get; set; }
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// sale_price and salePrice are two separate properties. Only salePrice has a grid column
        /// added by the column controller.
        /// </summary>
        public decimal? sale_price { get; set; }
        public decimal? salePrice { get; set; }//售价
        public decimal? inPrice { get; set; }//进价
        public string memo { get; set; }//摘要
        public string item_clsno { get; set; }//商品类型
        public string item_clsname { get; set; }//类型名称
        public string item_brand { get; set; }//品牌编号
        public string item_brandname { get; set; }//品牌名称

        /// <summary>
        /// produce_date and valid_date are written through EvmetorDateTimeYMDConverter, not
        /// Json.NET's default date format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }//生产日期
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }//保质期

        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }//季节编号
        public string season_name { get; set; }//季节名称
    }
}
