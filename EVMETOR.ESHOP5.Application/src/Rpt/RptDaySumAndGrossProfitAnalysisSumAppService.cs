/*
 * Builds a daily sales summary per branch from the sale flow table for the shared report base
 * class. GetSqlString returns a grouped query whose {0} slot receives branch filters, and
 * GetParams supplies the @oper_date_start, @oper_date_end and optional @branch_no values that
 * query names. GetSumSqlString gives the total-row columns and GetDefaultSort the row order. The
 * branch_no LIKE condition and its parameter are added under the same non-blank test in both
 * methods, so the two must be changed together. Rows are grouped per calendar day through
 * convert(varchar(10), oper_date, 121), which yields yyyy-mm-dd.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Daily sales summary per branch read from the sale flow table; A rows are sales, B rows
    /// returns and C rows gifts.
    /// </summary>
    public class RptDaySumAndGrossProfitAnalysisSumAppService : BaseReportAppService<RptDaySumAndGrossProfitAnalysisSumDTO>
    {
        /// <summary>
        /// 获取权限权限管理的门店Sql
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Example: an A row with source_price 10, sale_price 8 and qty 3 adds 6 to dct_amt,
            // the same B row with nonzero money subtracts 6, and C rows add nothing. Each column
            // is rounded to 4 places after summing.
            StringBuilder sb = new StringBuilder();
            // Return rows with zero money count as gift returns, not returns, so they are taken
            // off the gift quantity. Net figures are sales minus returns; gifts add quantity but
            // no amount.
            sb.Append(@" SELECT e.branch_no,f.branch_name,convert(varchar(10),e.oper_date,121) as oper_date, 
            round(sum(case when e.sell_way='A' then  e.sale_qnty else 0 end),4) as sale_qty,   
            round(sum(case when e.sell_way='A' then  e.sale_money else 0 end),4) as sale_amt,   
            round(sum( ( case when e.sell_way='B' then  e.sale_qnty else 0 end ) *  ( case sale_money when 0 then 0 else 1 end ) ),4) as ret_qty,   --去除赠送退货影响
            round(sum( ( case when e.sell_way='B' then  e.sale_money else 0 end ) * ( case sale_money when 0 then 0 else 1 end ) ),4) as ret_amt,   
            round(sum( ( case sale_money when 0 then 1 else 0 end ) * (case e.sell_way when 'C' then e.sale_qnty when 'B' then -e.sale_qnty else 0 end) ),4) as giv_qty,   
            round(sum( e.source_price * ( case sale_money when 0 then 1 else 0 end )  * (case e.sell_way when 'C' then e.sale_qnty when 'B' then -e.sale_qnty else 0 end) ) ,4) as giv_amt,  
            round(sum( (case sale_money when 0 then 0 else 1 end ) * (e.source_price - e.sale_price)*sale_qnty*(case when e.sell_way='B' then -1 when e.sell_way='C' then 0 else 1 end)  ),4) as dct_amt,
            round(sum(case when e.sell_way='B' then -e.sale_qnty  else e.sale_qnty end),4) as sum_qty,
            round(sum(case e.sell_way when 'A' then e.sale_money when 'B' then -e.sale_money  else 0 end),4) as sum_amt
            FROM t_rm_saleflow e 
            left join t_bd_branch_info f on f.branch_no = e.branch_no 
            WHERE e.oper_date between @oper_date_start and @oper_date_end {0} GROUP BY  e.branch_no,f.branch_name,convert(varchar(10),e.oper_date,121)
            ");
            // limit collects the AND conditions for {0}. For operator 1001 with no branch_no
            // filter it stays empty, leaving only the date range.
            StringBuilder limit = new StringBuilder();
            // If this condition is added without the matching @branch_no parameter from GetParams,
            // the query names an undeclared parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                limit.Append(" AND e.branch_no like @branch_no");
            }
            // The granted branch value is pasted into the SQL text; operator 1001 is not limited.
            string authBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(authBranchNo))
                    {
                        // A head branch sees rows whose branch has branch_header equal to the
                        // granted value, plus the granted branch itself when its trade type is 1.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // Only the first four characters of the flow's branch number are
                            // compared, so longer branch numbers match by their leading code.
                            limit.Append(" AND left(e.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + authBranchNo + " or (trade_type = '1' and branch_no =" + authBranchNo + ") )");
                        }
                        else
                        {
                            // A branch that is not a head sees only rows whose first four
                            // characters equal the granted value.
                            limit.Append(" AND left(e.branch_no,4)=" + authBranchNo);
                        }
                    }
                    else
                    {
                        // Always false, so with no granted branch the report is empty.
                        limit.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(authBranchNo))
                    {
                        // Here the granted value is pasted inside IN(...) and read as a list,
                        // while the other branches compare it with = as a single value.
                        limit.Append(" AND left(e.branch_no,4) IN(" + authBranchNo + ")");
                        // Trade type 1 branches are removed even when they appear in the granted
                        // list.
                        limit.Append(" AND left(e.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        limit.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(authBranchNo))
                    {
                        // For a plain 0000 login the granted value is only checked for being
                        // non-empty and is not placed into the SQL.
                        limit.Append(" AND left(e.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        limit.Append(" AND 1=2");
                    }
                }
            }
            // The {0} slot receives the branch conditions; braces in the SQL would need doubling.
            string sql = string.Format(sb.ToString(), limit.ToString());

            return sql;
        }

        /// <summary>
        /// Every total-row column sums a column produced by GetSqlString, so renaming a column
        /// there requires the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The discount total dct_amt is left out of the total row.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(ret_qty) AS ret_qty,
SUM(ret_amt) AS ret_amt,SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();

            //表示不限日期
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // Together with beginDate this is an open range, used whenever a date filter is
            // missing, blank or does not parse.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // A missing or blank key keeps the default begin date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null)
                {
                    beginDate = begin.Value;
                }
            }
            paramList.Add(new SqlParameter("@oper_date_start", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    // Today or later with a cut-off time uses that time; otherwise the range ends
                    // at 23:59:59 of that day.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // The cut-off time is used as given, so the range ends at that moment
                        // rather than at the end of the day.
                        endDate = time.Value;
                    }
                    else
                    {
                        // A time part on the end date is kept, so 2 March 10:00 becomes 3 March
                        // 09:59:59, while 2 March 00:00 becomes 2 March 23:59:59.
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@oper_date_end", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix match, so "01" matches every branch number
                // starting with "01".
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Only date and branch parameters are supplied, because the query names no others.
            return paramList;
        }
    }
}
