using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店销售分析 = DTO
    /// </summary>
    public class RptBranchSaleReportDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public Nullable<decimal> so_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public Nullable<decimal> so_amt { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public Nullable<decimal> avg_cost_amt { get; set; }

        /// <summary>
        /// 门店费用
        /// </summary>
        public Nullable<decimal> branch_cost { get; set; }

        /// <summary>
        /// 净利润
        /// </summary>
        public Nullable<decimal> netmargin_amt { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public Nullable<decimal> avg_profit_amt { get; set; }
        /// <summary>
        ///毛利率
        /// </summary>
        public Nullable<decimal> profit_rate { get; set; }
    }
}
