using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Property names match the column aliases the queries return. sale_way holds the text label,
    /// not the flag code. profit_rate is a fraction, so 0.25 means 25%. The numeric fields are
    /// nullable.
    /// </summary>
    public class RptProfitAnalysisClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店分类
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 门店分类
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 商品品类
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品品类
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 供销方式
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 平均成本额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 平均毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }
    }
}
