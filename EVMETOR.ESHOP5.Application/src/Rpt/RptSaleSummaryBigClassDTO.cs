/*
 * Holds one row of the class-level sales summary; property names match the summary query's column
 * aliases, and sale_rate is set after loading as the row's share of total sales.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// All figures are nullable decimals, so a missing sum stays null.
    /// </summary>
    public class RptSaleSummaryBigClassDTO : BaseReportDTO
    {
        //品类大类
        public string item_clsno { get; set; }
        //大类名称
        public string item_clsname { get; set; }
        //数量
        public decimal? so_qty { get; set; }
        //销售金额
        public decimal? so_amt { get; set; }
        //成本金额
        public decimal? avg_cost_amt { get; set; }
        //毛利额
        public decimal? avg_profit_amt { get; set; }
        //毛利率
        public decimal? avg_rate { get; set; }
        //销售占比
        public decimal? sale_rate { get; set; }
        //不含税销售金额
        public decimal? not_tax_amt { get; set; }
        //不含税成本金额
        public decimal? not_tax_cost_amt { get; set; }
    }
}
