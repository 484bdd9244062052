using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the per-category report. sale_rate is not read from SQL; it is filled in on
    /// export.
    /// </summary>
    public class RptSaleSummaryClassDTO : BaseReportDTO
    {
        /// <summary>
        ///类别编码
        /// </summary>
        public String item_clsno { get; set; }
        /// <summary>
        ///类别名称
        /// </summary>
        public String item_clsname { get; set; }
        /// <summary>
        ///销售数量
        /// </summary>
        public Decimal? so_qty { get; set; }
        /// <summary>
        ///销售金额
        /// </summary>
        public Decimal? so_amt { get; set; }
        /// <summary>
        ///销售成本
        /// </summary>
        public Decimal? avg_cost_amt { get; set; }
        /// <summary>
        ///毛利
        /// </summary>
        public Decimal? avg_profit_amt { get; set; }
        /// <summary>
        ///毛利率
        /// </summary>
        public Decimal? avg_rate { get; set; }

        /// <summary>
        /// 销售占比
        /// </summary>
        public Decimal? sale_rate { get; set; }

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
