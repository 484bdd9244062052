using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Row shape for the sales and stock summary. Property names must match the SQL column aliases.
    /// </summary>
    public class RptSaleStockSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 厂商
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 季节
        /// </summary>
        public string season_name { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? cost_price { get; set; }

        /// <summary>
        /// 售出数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 售价金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 总部库存
        /// </summary>
        public decimal? hq_stock_qty { get; set; }

        /// <summary>
        /// 门市库存
        /// </summary>
        public decimal? branch_stock_qty { get; set; }

        /// <summary>
        /// 在途库存
        /// </summary>
        public decimal? dcm_otw_qty { get; set; }

        /// <summary>
        /// 合计库存
        /// </summary>
        public decimal? sum_stock_qty { get; set; }
    }
}
