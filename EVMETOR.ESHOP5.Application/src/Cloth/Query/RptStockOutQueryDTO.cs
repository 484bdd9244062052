/*
 * Holds one row of the stock report that RptStockOutQueryAppService is typed to, on top of the
 * base report fields.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public class RptStockOutQueryDTO: BaseReportDTO
    {
        public string item_clsno { get; set; } //类别
        public string item_clsname { get; set; } //《类别名称》
        public string item_no { get; set; } //[原编号]
        public string item_subno { get; set; } //[编号]
        public string color_name { get; set; } //[颜色]
        public string size_name { get; set; } //[尺码]
        public string branch_no { get; set; } //[门店编号]
        public string branch_name { get; set; } //[门店名称]
        public string item_name { get; set; } //[商品名称]
        public string item_barcode { get; set; } //[条码]
        public string item_size { get; set; } //[规格]
        public string item_brand { get; set; } //《品牌》    
        /// <summary>
        /// stock_qty is nullable, so a row without a stock figure stays null rather than 0.
        /// </summary>
        public decimal? stock_qty { get; set; } //【总计库存】

    }
}
