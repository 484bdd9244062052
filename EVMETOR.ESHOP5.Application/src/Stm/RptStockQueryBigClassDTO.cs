using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One summary row per major category, with quantities and amounts summed over the filtered
    /// branches.
    /// </summary>
    public class RptStockQueryBigClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 大类编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 大类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 大仓库存数量
        /// </summary>
        public decimal? large_qty { get; set; }

        /// <summary>
        /// 分店库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }

        /// <summary>
        /// 进销存库存金额
        /// </summary>
        public decimal? jcstock_amt { get; set; }

        /// <summary>
        /// 进销存库存数量
        /// </summary>
        public decimal? jcstock_qty { get; set; }

        /// <summary>
        /// 在途量
        /// </summary>
        public decimal? on_the_way_qty { get; set; }

        /// <summary>
        /// 可用库存数量
        /// </summary>
        public decimal? sum_stock_qty { get; set; }

        /// <summary>
        /// 无税金额
        /// </summary>
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 现零售金额
        /// </summary>
        public decimal? stpos_amt { get; set; }

        /// <summary>
        /// 库存成本占比
        /// </summary>
        public decimal? stock_cost_per { get; set; }

        /// <summary>
        /// 库存售价占比
        /// </summary>
        public decimal? stock_sale_per { get; set; }
    }
}
