using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存价格区间查询DTO
    /// </summary>
    public class RptStockQueryPriceFeatureDTO : BaseReportDTO
    {
        /// <summary>
        /// 价格特性编号
        /// </summary>
        public string price_feature_id { get; set; }
        /// <summary>
        /// 价格特性名称
        /// </summary>
        public string price_feature_name { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 库存成本值
        /// </summary>
        public decimal? stock_cost_amt { get; set; }
        /// <summary>
        /// 库存金额
        /// </summary>
        public decimal? stock_sale_amt { get; set; }
        /// <summary>
        /// 库存成本占比
        /// </summary>
        public decimal? stock_cost_per { get; set; }
        /// <summary>
        /// 库存金额占比
        /// </summary>
        public decimal? stock_sale_per { get; set; }
    }
}
