using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM {
    /// <summary>
    /// Row of the item stock summary. Quantities and amount are nullable, so an empty aggregate
    /// stays null instead of zero.
    /// </summary>
    public class RptTryStockQueryItemStockSummaryDTO : BaseReportDTO {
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
        /// 库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }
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
    }
}
