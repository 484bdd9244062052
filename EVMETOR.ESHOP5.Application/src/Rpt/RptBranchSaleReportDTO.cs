using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the store sales report. The property names must match the grid column fields
    /// so_amt, avg_cost_amt, avg_profit_amt, profit_rate and netmargin_amt, which the column
    /// control adds according to price rights.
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
        /// 销售量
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
        /// The column control adds no column for this field, so it shows only if the base column
        /// settings list it.
        /// </summary>
        public decimal? branch_cost { get; set; }

        /// <summary>
        /// 净利润
        /// </summary>
        public decimal? netmargin_amt { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }
    }
}
