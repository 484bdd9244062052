using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the daily profit report for one branch and one day. so_amt equals pos_amt plus
    /// pf_amt.
    /// </summary>
    public class RptSaleSummaryDateProfitDTO : BaseReportDTO
    {
        /// <summary>
        ///门店编号
        /// </summary>
        public String branch_no { get; set; }
        /// <summary>
        ///门店名称
        /// </summary>
        public String branch_name { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public String oper_date { get; set; }
        /// <summary>
        ///销售金额
        /// </summary>
        public Decimal? so_amt { get; set; }
        /// <summary>
        ///销售成本
        /// </summary>
        public Decimal? avg_cost_amt { get; set; }

        /// <summary>
        ///POS销售金额
        /// </summary>
        public Decimal? pos_amt { get; set; }

        /// <summary>
        /// 批发销售金额
        /// </summary>
        public Decimal? pf_amt { get; set; }
        /// <summary>
        ///销售毛利
        /// </summary>
        public Decimal? avg_profit_amt { get; set; }
        /// <summary>
        ///销售毛利率
        /// </summary>
        public Decimal? avg_rate { get; set; }

        /// <summary>
        /// 不含税销售金额
        /// </summary>
        public Decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 不含税销售成本
        /// </summary>
        public decimal? not_tax_cost_amt { get; set; }
    }
}
