using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// One row of the branch stock report. Property names must match the SQL column aliases, which
    /// the base report maps by name.
    /// </summary>
    public partial class RptAItemStockQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 商品套装编号
        /// </summary>
        public string comb_item_no { get; set; }
        /// <summary>
        /// 商品名称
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
        /// 副条码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 助记符
        /// </summary>
        public string item_rem { get; set; }
        /// <summary>
        /// 单位编号
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 门店库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 大件库存
        /// </summary>
        public decimal? large_qty { get; set; }
        /// <summary>
        /// 采购规格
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
        /// 分类编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// Neither this field nor the next has a description. Both are filled by name from the
        /// query result.
        /// </summary>
        public string code_name { get; set; }
    }


}
