using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM {
    /// <summary>
    /// Row of the stock summary per store and item. It carries unit prices next to the stock value
    /// at cost, sale and wholesale price, and each pair is shown or hidden together by price
    /// rights.
    /// </summary>
    public class RptTryStockQueryStockSummaryDTO : BaseReportDTO {
        /// <summary>
        /// 分店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 品号
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 中文名
        /// </summary>
        public string item_rem { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string item_supcust { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 大单位数量
        /// </summary>
        public decimal? large_qty { get; set; }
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
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别名
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 分店类型
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 分店类型名
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 供应商名
        /// </summary>
        public string sup_name { get; set; }
    }
}
