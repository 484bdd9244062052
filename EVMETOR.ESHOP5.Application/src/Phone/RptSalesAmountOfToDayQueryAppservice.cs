/*
 * Reports daily retail quantity and amount per four-character branch prefix from the daily summary
 * table, with each row's growth against the day before. GetParams declares @oper_date and
 * @branch_no, and GetSqlString fills two placeholders with matching filters: {0} limits the
 * current-day set and {1} the previous-day set. Both subqueries use the alias A, so either
 * condition text refers to A.branch_no and A.oper_date.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 当日销售金额查询
    /// </summary>
    public class RptSalesAmountOfToDayQueryAppservice : BasePhoneReportAppService<RptSalesAmountOfToDayQueryDTO>
    {
        /// <summary>
        /// Only date and branch parameters are built; other filters are ignored.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {

            List<SqlParameter> paramList = new List<SqlParameter>();
            // Without a date, every day in the summary table is reported, each compared with its
            // own previous day.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                // Fallback used only when the date token converts to null.
                DateTime dtBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                DateTime? dtTime = conditions["date"].ToObject<DateTime?>();
                if (dtTime.HasValue)
                    dtBeginTime = dtTime.Value;
                // Sent as a 10-character "yyyy-MM-dd" string, so only the day counts and any time
                // is dropped; 2020-03-05 14:00 becomes "2020-03-05".
                paramList.Add(new SqlParameter("@oper_date",dtBeginTime.ToString("yyyy-MM-dd")) { SqlDbType= SqlDbType.VarChar,Size=10});
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
 
            return paramList;
        }

        /// <summary>
        /// 门店每日零售数量金额（进销存日汇总），growth_rate 为比前一日金额的增长率
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Quantity is pos_qty minus pos_ret_qty plus pos_send_qty, and amount is pos_amt minus
            // pos_ret_amt, grouped by "yyyy-MM-dd" day and branch prefix; only prefixes found in
            // t_bd_branch_info appear. growth_rate divides the change by the previous amount, so
            // 120 against 100 gives 0.2, and a missing or zero previous amount gives 0.
            string sql = @"SELECT t.oper_date, c.branch_name, t.sale_qty, t.sale_amt,
        CASE isnull(p.sale_amt,0) WHEN 0 THEN 0 ELSE (t.sale_amt - p.sale_amt) / p.sale_amt END AS growth_rate
FROM    (SELECT CONVERT(varchar(10), A.oper_date, 120) AS oper_date, LEFT(A.branch_no,4) AS branch_no, SUM(isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0)) AS sale_qty, SUM(isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)) AS sale_amt FROM t_da_jxc_daysum A WHERE 1=1 {0} GROUP BY CONVERT(varchar(10), A.oper_date, 120), LEFT(A.branch_no,4)) t JOIN t_bd_branch_info c ON c.branch_no = t.branch_no
        LEFT JOIN (SELECT CONVERT(varchar(10), A.oper_date, 120) AS oper_date, LEFT(A.branch_no,4) AS branch_no, SUM(isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0)) AS sale_qty, SUM(isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)) AS sale_amt FROM t_da_jxc_daysum A WHERE 1=1 {1} GROUP BY CONVERT(varchar(10), A.oper_date, 120), LEFT(A.branch_no,4)) p ON p.branch_no = t.branch_no AND p.oper_date = CONVERT(varchar(10), DATEADD(day, -1, t.oper_date), 120)";
            StringBuilder sb = new StringBuilder();
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            StringBuilder prev = new StringBuilder();
            if (has("date"))
            {
                // Style 120 cut to 10 characters yields the same "yyyy-MM-dd" text as the
                // parameter, so this matches the whole day.
                sb.Append(" AND CONVERT(varchar(10), A.oper_date, 120) = @oper_date");
                // Picks the day before @oper_date, which is the only previous-day data the join
                // can use.
                prev.Append(" AND CONVERT(varchar(10), A.oper_date, 120) = CONVERT(varchar(10), DATEADD(day, -1, @oper_date), 120)");
            }
            if (has("branch_no")) sb.Append(" AND A.branch_no LIKE @branch_no");
            // Visibility conditions go only into the current-day text; previous-day rows show up
            // only through the join to rows that passed it.
            Wsm.WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "A.branch_no");
            // Appended after the grant step, so the previous-day text gets the caller's branch
            // prefix but no visibility condition.
            if (has("branch_no")) prev.Append(" AND A.branch_no LIKE @branch_no");
            return string.Format(sql, sb.ToString(), prev.ToString());
        }

        protected override string GetDefaultSort()
        {
            // An empty default sort leaves the ordering to the base class.
            return string.Empty;
        }
    }
}
