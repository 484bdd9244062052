/*
 * Builds a per-branch, per-day profit summary from the daily summary table, with subtotals per
 * branch. GetSqlString sums sales, cost and profit for each branch and date, then inserts the
 * optional branch filter and a grant clause into the WHERE. GetParams supplies the only parameter,
 * under the same non-blank test. GetSumDictionary gives the branch subtotals and GetSumSqlString
 * the grand total, both taking the rate from summed amounts.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Branch profit summary with subtotals by branch; the rate in each group is total profit over
    /// total sales, 0 when sales are 0.
    /// </summary>
    public class RptBProfitSummaryAppService : BaseGroupReportAppService<RptBProfitSummaryDTO>
    {
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "branch_no" };
        }
        protected override List<string> GetOrderByFields()
        {
            return new List<string>();
        }
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                { "sale_amt",new SumExpression("SUM(sale_amt)")},
                { "cost_amt",new SumExpression("SUM(cost_amt)")},
                { "pos_amt",new SumExpression("SUM(pos_amt)")},
                { "so_amt",new SumExpression("SUM(so_amt)")},
                { "profit_amt",new SumExpression("SUM(profit_amt)")},
                { "profit_rate",new SumExpression(SumType.Iif,"iif(SUM(sale_amt)=0,0,SUM(profit_amt)/SUM(sale_amt))")}
            };
        }
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_amt) AS sale_amt,
SUM(cost_amt) AS cost_amt,
SUM(pos_amt) AS pos_amt,
SUM(so_amt) AS so_amt,
SUM(profit_amt) AS profit_amt,
CASE WHEN SUM(sale_amt) = 0 THEN 0 ELSE SUM(profit_amt) / SUM(sale_amt) END AS profit_rate";
        }
        protected override string GetDefaultSort()
        {
            // Sorts by branch, then date, so each branch's days read in date order under its
            // subtotal.
            return "branch_no,oper_date";
        }
        /// <summary>
        /// 行查询：按门店+日期汇总日进销存（t_da_jxc_daysum）的前台（POS）与批发销售、成本与毛利，
        /// 算法同手机端月销售汇总（MMRptMonthSaleSum）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Cost is net quantity (returns off, delivery quantity on) times each row's
            // cost_price. For example, 10 at 6 gives 60, so delivery quantity adds cost without
            // adding amount. Before grouping, rows are dropped when all six checked POS and
            // wholesale quantity and amount columns are zero. The text is used as a format string,
            // so any literal brace added to it must be doubled.
            string sql = @"SELECT t.*, profit_rate = (CASE t.sale_amt WHEN 0 THEN 0 ELSE t.profit_amt / t.sale_amt END)
FROM ( SELECT a.branch_no, c.branch_name, a.oper_date,
            SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS sale_amt,
            SUM((a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) * a.cost_price) AS cost_amt,
            SUM(a.pos_amt - a.pos_ret_amt) AS pos_amt,
            SUM(a.so_amt) AS so_amt,
            ISNULL(SUM(a.so_amt + a.pos_amt - a.pos_ret_amt),0) - ISNULL(SUM((a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) * a.cost_price),0) AS profit_amt
       FROM t_da_jxc_daysum a
            INNER JOIN t_bd_branch_info c ON a.branch_no = c.branch_no
            INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
       WHERE NOT (a.pos_qty = 0 AND a.pos_amt = 0 AND a.pos_ret_qty = 0 AND a.pos_send_qty = 0 AND a.so_qty = 0 AND a.so_amt = 0) {0}
       GROUP BY a.branch_no, c.branch_name, a.oper_date ) t";
            // The branch clause is written only for a non-blank branch_no, the same test GetParams
            // uses to add @branch_no.
            string where = conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())
                ? " AND a.branch_no LIKE @branch_no" : "";
            // The grant clause is placed after the branch filter inside the WHERE. It comes from a
            // new RptProfitAnalysisBranchNoGroupAppService built only for this call, and "b" is
            // passed as the alias of the item table.
            return string.Format(sql, where + new RptProfitAnalysisBranchNoGroupAppService().GrantWhere("a.branch_no", "b", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// Only the branch filter is parameterised here, as a prefix match.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> paramList = new List<System.Data.SqlClient.SqlParameter>();
            // Prefix match, e.g. "01" also selects "0105"; this must stay in step with the test in
            // GetSqlString.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }
    /// <summary>
    /// Amounts are nullable so a row may carry no value for a column.
    /// </summary>
    public class RptBProfitSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }
        public Decimal? sale_amt { get; set; }
        public Decimal? cost_amt { get; set; }
        public Decimal? pos_amt { get; set; }
        public Decimal? so_amt { get; set; }
        public Decimal? profit_amt { get; set; }
        public Decimal? profit_rate { get; set; }
    }
}
