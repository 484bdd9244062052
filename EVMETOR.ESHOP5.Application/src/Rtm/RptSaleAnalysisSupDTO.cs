using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per store and supplier, with the same measures as the season report. sup_name stays
    /// null when no supplier of flag S matches, since the join is a left join.
    /// </summary>
    public class RptSaleAnalysisSupDTO: BaseReportDTO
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
        /// 供应商编码
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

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
