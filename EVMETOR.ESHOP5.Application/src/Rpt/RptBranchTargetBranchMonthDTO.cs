/*
 * Holds one row of the monthly branch target report. year_month, code_id, code_name, the target
 * and actual amounts, and the completion-rate strings carry the column aliases used by
 * RptBranchTargetBranchMonthAppService's query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchTargetBranchMonthDTO : BaseReportDTO
    {
        /// <summary>
        /// 年月
        /// </summary>
        public string year_month { get; set; }

        /// <summary>
        /// 门店代码
        /// </summary>
        public string code_id { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string code_name { get; set; }

        /// <summary>
        /// 销售金额任务
        /// </summary>
        public decimal? target_sale_amt { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? net_sale_amt { get; set; }

        /// <summary>
        /// 当月销售金额完成率
        /// </summary>
        public string target_sale_per { get; set; }

        /// <summary>
        /// Monthly gross-profit target, read from the target table's profit_amt column.
        /// </summary>
        public decimal? target_profit_amt { get; set; }

        /// <summary>
        /// Actual gross profit: the month's summed avg_profit_amt over every branch matched by the
        /// code prefix.
        /// </summary>
        public decimal? profit_amt { get; set; }

        public decimal? net_profit_amt { get; set; }

        /// <summary>
        /// Text, not a number: the profit completion rate ending in '%', or '0.00' when the target
        /// is zero.
        /// </summary>
        public string target_profit_per { get; set; }
    }
}
