/*
 * Holds one row of the yearly salesman target report. It carries the period, salesman, targets,
 * actual and rate-scaled sales and profit, text percentages and branch. Each property name matches
 * a column alias in the report query.
 */
using System.Data.SqlClient;
using System.Web;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Percent fields are text, either a number followed by '%' or '0.00' for a zero target;
    /// amounts are nullable decimals.
    /// </summary>
    public class RptTargetSellManYearDTO : BaseReportDTO
    {
        #region 表单字段

        /// <summary>
        /// 年月																										
        /// </summary>																										
        public string year_month { get; set; }
        /// <summary>
        /// 员工编码																										
        /// </summary>																										
        public string code_id { get; set; }
        /// <summary>
        /// 员工姓名
        /// </summary>
        public string code_name { get; set; }

        /// <summary>
        /// 目标金额																										
        /// </summary>																										
        public decimal? target_sale_amt { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 出勤比例修正后的销售金额
        /// </summary>
        public decimal? net_sale_amt { get; set; }

        /// <summary>
        /// 销售完成百分比
        /// </summary>
        public string target_sale_per { get; set; }

        /// <summary>
        /// 目标毛利
        /// </summary>
        public decimal? target_profit_amt { get; set; }

        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 成本比例修正后的毛利
        /// </summary>
        public decimal? net_profit_amt { get; set; }

        /// <summary>
        /// 毛利完成百分比
        /// </summary>
        public string target_profit_per { get; set; }


        /// <summary>
        /// May be 'ALL' from the query's added branch row, or null when no branch record matches.
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// Comes from the branch table, or from the literal label for the 'ALL' entry.
        /// </summary>
        public string branch_name { get; set; }
        #endregion
    }
}
