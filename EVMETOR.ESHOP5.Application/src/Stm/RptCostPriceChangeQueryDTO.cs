
/*
 * Holds one row of the cost-price-change report: branch, sheet, item, old and new cost price,
 * price difference, stock quantity and six attribute values.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The property names are the column names the report service uses in its totals and sort
    /// expressions.
    /// </summary>
    public class RptCostPriceChangeQueryDTO : Core.BaseReportDTO
    {
        public string branch_no { get; set; }//门店编号
        public string branch_name { get; set; }//门店名称
        public string sheet_no { get; set; }//单据号
        public string item_no { get; set; }//商品条码
        public string item_subno { get; set; }//商品编码
        public string item_name { get; set; }//商品名称
        public string item_clsno { get; set; }//商品类别编号
        public decimal? old_price { get; set; }//原成本价
        public decimal? new_price { get; set; }//新成本价
        /// <summary>
        /// pro_code1 to pro_code6 feed the attribute grid columns that
        /// RptCostPriceChangeQueryGridColumnCtrl adds only when enabled.
        /// </summary>
        public string pro_code1 { get; set; }//对象属性1
        public string pro_code2 { get; set; }//对象属性2
        public string pro_code3 { get; set; }//对象属性3
        public string pro_code4 { get; set; }//对象属性4
        public string pro_code5 { get; set; }//对象属性5
        public string pro_code6 { get; set; }//对象属性6
        public decimal? diff_price { get; set; }//调价差额
        public decimal? stock_qty { get; set; }//库存数量
    }
}
