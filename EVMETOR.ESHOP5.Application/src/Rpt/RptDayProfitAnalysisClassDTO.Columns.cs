namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 日利润分析表
    /// </summary>
    public class RptDayProfitAnalysisClassDTO : Core.BaseReportDTO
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
        /// 日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 门店分类编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 门店分类名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 商品分类编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品进货方式
        /// </summary>
        public string item_sup_flag { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_percent { get; set; }
    }
}
