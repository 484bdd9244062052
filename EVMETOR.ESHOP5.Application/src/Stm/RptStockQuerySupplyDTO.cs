namespace EVMETOR.ESHOP5.Application.Stm
{
    using EVMETOR.ESHOP5.Application.Core;

    /// <summary>
    /// 供应商查询DTO
    /// </summary>
    public class RptStockQuerySupplyDTO : BaseReportDTO
    {
        /// <summary>
        /// 供应商
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 大仓库存量
        /// </summary>
        public decimal? large_qty { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? stock_amt { get; set; }

        /// <summary>
        /// 鉴赏衣橱成本金额
        /// </summary>
        public decimal? jcstock_amt { get; set; }

        /// <summary>
        /// 鉴赏衣橱库存数量
        /// </summary>
        public decimal? jcstock_qty { get; set; }

        /// <summary>
        /// 在途数量
        /// </summary>
        public decimal? on_the_way_qty { get; set; }

        /// <summary>
        /// 总库存数量
        /// </summary>
        public decimal? sum_stock_qty { get; set; }

        /// <summary>
        /// 不含税
        /// </summary>
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 含税
        /// </summary>
        public decimal? stpos_amt { get; set; }
    }
}
