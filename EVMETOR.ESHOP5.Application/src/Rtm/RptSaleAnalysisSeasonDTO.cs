using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per store and season, with sold, returned and given quantities and amounts, profit,
    /// stock and each row's share of the report totals. Amount fields are nullable so a column can
    /// be left empty. The three share fields are fractions of the whole result, not of the store.
    /// </summary>
    public class RptSaleAnalysisSeasonDTO: BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 门店级别编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 门店级别名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 季节编码
        /// </summary>
        public string season_id { get; set; }

        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt { get; set; }

        /// <summary>
        /// 合计数量
        /// </summary>
        public decimal? sum_qty { get; set; }

        /// <summary>
        /// 合计金额
        /// </summary>
        public decimal? sum_amt { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 库存金额
        /// </summary>
        public decimal? stock_cost_amt { get; set; }

        /// <summary>
        /// 销售占比
        /// </summary>
        public decimal? sale_per { get; set; }

        /// <summary>
        /// 毛利占比
        /// </summary>
        public decimal? profit_per { get; set; }

        /// <summary>
        /// 库存占比
        /// </summary>
        public decimal? stock_cost_per { get; set; }
    }
}
