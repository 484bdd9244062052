/*
 * Holds one row of the over-stock report. The row gives branch and item identity, stock quantity,
 * sales count, the most recent sale and purchase with their quantities, item details such as size,
 * category and brand, and six attribute values.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// BaseReportDTO supplies the shared report row members. The properties here add this report's
    /// own columns.
    /// </summary>
    public class RptOverStockDTO : Core.BaseReportDTO
    {

        public string branch_no { get; set; }//门店编号
        public string branch_name { get; set; }//门店名称 
        public string item_no { get; set; }//商品货号
        public string item_name { get; set; }//商品名称
        public decimal? stock_qty { get; set; }//商品库存数量
        public decimal? f_sale_qty { get; set; }//销售件数
        /// <summary>
        /// The most recent sale and purchase dates are plain strings, so they are serialised as
        /// they come from the query, with no date converter.
        /// </summary>
        public string e_oper_date { get; set; }//最近销售日期
        public decimal? sale_qty { get; set; }//最近销售数量
        public string oper_date { get; set; }//最近进货日期
        public decimal? d_pi_qty { get; set; }//最近进货数量
        public string item_subno { get; set; }//商品编码
        /// <summary>
        /// Only build_date is a DateTime, and it is written to JSON through
        /// EvmetorDateTimeConverter instead of Json.NET's default date format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? build_date { get; set; }//建档日期
        public string item_size { get; set; }//商品规格
        public string item_clsno { get; set; }//商品类别编号
        public string item_clsname { get; set; }//商品类别
        public string item_brand { get; set; }//品牌编号
        public string item_brandname { get; set; }//品牌名称
        public string pro_code1 { get; set; }//对象属性1
        public string pro_code2 { get; set; }//对象属性2
        public string pro_code3 { get; set; }//对象属性3
        public string pro_code4 { get; set; }//对象属性4
        public string pro_code5 { get; set; }//对象属性5
        public string pro_code6 { get; set; }//对象属性6
    }
}
