/*
 * Holds one row of the wholesale purchase-sales-stock report: item identity and classification
 * text, nullable decimal quantities and amounts, a main supplier and six product attribute codes,
 * plus whatever BaseReportDTO contributes. Several property names equal the field strings that the
 * grid column control registers, such as main_supcust, sml_sub_amt, sub_amt, cost_amt, avg_amt and
 * sale_price.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
	/// RptWholesaleItemClsQueryItemSummaryDTO.cs 2015-8-12
    /// 进销存查询报表->数据传输对象类
	/// </summary>
    public class RptWholesaleItemClsQueryItemSummaryDTO : BaseReportDTO
    {
        public string item_no { get; set; }             // 商品号
        public string item_name { get; set; }           // 商品名称
        public string item_subno { get; set; }          // 商品副编码
        public string item_clsno { get; set; }            // 商品分类编码
        public string item_clsname { get; set; }          // 商品分类名称
        public string item_size { get; set; }           // 规格
        public string unit_no { get; set; }             // 单位编码
        /// <summary>
        /// Every figure is a nullable decimal, so a row can leave a quantity or amount empty
        /// instead of holding zero.
        /// </summary>
        public decimal? sml_real_qty { get; set; }          // 小计实际数量
        public decimal? sml_sub_amt { get; set; }           // 小计金额
        public decimal? sub_tax_amt { get; set; }           // 税后金额
        public decimal? tax_amt { get; set; }               // 税金额
        public decimal? real_qty { get; set; }              // 实际数量
        public decimal? sub_amt { get; set; }               // 含税金额
        public decimal? return_qty { get; set; }            // 退货数量
        public decimal? return_amt { get; set; }            // 退货金额
        public decimal? send_qty { get; set; }              // 赠送数量
        public decimal? send_amt { get; set; }              // 赠送金额
        public decimal? cost_amt { get; set; }              // 成本金额
        public decimal? avg_amt { get; set; }               // 毛利

        /// <summary>
        /// The grid adds a column with this field name only for the item summary report, and only
        /// when the login branch is 0000 or GetIsSupVisible returns "1".
        /// </summary>
        public string main_supcust { get; set; } // 主供应商
        /// <summary>
        /// The grid control shows this field under the 零售价 title and sale_total_price under 售价金额,
        /// each only when the operator's price rights allow it.
        /// </summary>
        public decimal? sale_price { get; set; }
        public decimal? sale_total_price { get; set; }
        public string pro_code1 { get; set; }// 产地    
        public string pro_code2 { get; set; }// 剂型  
        public string pro_code3 { get; set; }// 颜色 
        public string pro_code4 { get; set; }// 价格本 
        public string pro_code5 { get; set; }// 保存期 
        public string pro_code6 { get; set; }// 国产进口


    }
}
