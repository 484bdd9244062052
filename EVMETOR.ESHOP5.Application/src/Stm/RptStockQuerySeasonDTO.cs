using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
   /// <summary>
   /// One report row per season. The two share fields are fractions of the grand totals for the
   /// same filter.
   /// </summary>
   public class RptStockQuerySeasonDTO:BaseReportDTO
    {
        /// <summary>
        /// 季节号
        /// </summary>
        public string season_id { get; set; }

        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? stock_cost_amt { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? stock_sale_amt { get; set; }

        /// <summary>
        /// 成本金额比
        /// </summary>
        public decimal? stock_cost_per { get; set; }

        /// <summary>
        /// 零售金额比
        /// </summary>
        public decimal? stock_sale_per { get; set; }


    }
}
