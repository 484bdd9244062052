using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row per store and item. Property names match the SUM aliases and the default sort
    /// columns branch_no and item_no.
    /// </summary>
    public class RptBranchSaleSummaryItemDTO : BaseReportDTO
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
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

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
        /// 销售利润
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 商品简称
        /// </summary>
        public string item_subname { get; set; }
    }
}
