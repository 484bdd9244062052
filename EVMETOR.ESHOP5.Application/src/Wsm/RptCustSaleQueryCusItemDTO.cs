/*
 * Row shape of the customer-by-item sales report, with each property named after a column alias of
 * the report query; codes, names and dates are strings, and quantities and amounts are nullable
 * decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptCustSaleQueryCusItemDTO : BaseReportDTO
    {
        public string sup_no { get; set; }  //客户编码 
        public string sup_name { get; set; }//客户名称 
        public string item_no { get; set; }//款号
        public string item_name { get; set; }//品名
        public string item_sub { get; set; }//自编码
        public string item_barcode { get; set; }//条码编码
        public string produce_date { get; set; }//生产日期
        public string valid_date { get; set; }//有效期
        public decimal? sml_qty { get; set; } //小计数量
        public decimal? sml_amt { get; set; } //小计金额
        public decimal? sub_amt_tax { get; set; } //不含税售价金额
        public decimal? tax_amt { get; set; } //税额
        public decimal? real_qty { get; set; } //销售数量
        public decimal? sub_amt { get; set; } //销售金额
        public decimal? return_qty { get; set; } //退货数量
        public decimal? return_amt { get; set; } //退货金额
        public decimal? send_qty { get; set; } //赠送数量
        public decimal? send_amt { get; set; } //赠送金额
        public decimal? cost_amt { get; set; } //成本金额
        public decimal? avg_amt { get; set; } //毛利额
        /// <summary>
        /// Held as text because the query returns the ratio as a varchar, such as '0.25', or '0'
        /// when the subtotal amount is zero.
        /// </summary>
        public string profit_per { get; set; } //毛利率
    }
}
