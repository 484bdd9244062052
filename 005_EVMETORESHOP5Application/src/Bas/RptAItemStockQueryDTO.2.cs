using EVMETOR.ESHOP5.DataAccess;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// One report row. Property names equal the query aliases. large_qty is stock_qty divided by
    /// purchase_spec when that spec is above 1. stock_amt, stock_sale and stock_base are stock_qty
    /// times cost, sale and base price. stock_sale is null when the store prefix has no price row.
    /// </summary>
    public class RptAItemStockQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 组合商品编号
        /// </summary>
        public string comb_item_no { get; set; }
        /// <summary>
        /// 组合商品名称
        /// </summary>
        public string comb_item_name { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 助记码
        /// </summary>
        public string item_rem { get; set; }
        /// <summary>
        /// 单位	
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 库存	
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 大单位数
        /// </summary>
        public decimal? large_qty { get; set; }
        /// <summary>
        /// 大单位
        /// </summary>
        public decimal? purchase_spec { get; set; }
        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? cost_price { get; set; }
        /// <summary>
        /// 库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 售价金额
        /// </summary>
        public decimal? stock_sale { get; set; }
        /// <summary>
        /// 批发价
        /// </summary>
        public decimal? base_price { get; set; }
        /// <summary>
        /// 批发金额
        /// </summary>
        public decimal? stock_base { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 扩展属性
        /// </summary>
        public string code_name { get; set; }
        /// <summary>
        /// 分公司编号
        /// </summary>
        public string branch_clsno { get; set; }
    }
}
