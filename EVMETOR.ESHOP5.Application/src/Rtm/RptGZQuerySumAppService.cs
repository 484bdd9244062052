/*
 * Builds an aggregated SQL Server query over t_rm_gzcustomer that returns one row per branch and
 * calendar day of oper_date, with sales, paid amount and outstanding amount, along with its
 * parameter list. GetSqlString fills {0} with a WHERE made of one clause per non-blank condition
 * plus the operator's branch restriction. There is no fixed pay_flag clause, so the WHERE can be
 * omitted entirely. GetParams supplies the matching @ parameters under the same per-key test,
 * GetSumSqlString totals the three amounts, and GetDefaultSort orders by branch_no.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptGZQuerySumAppService : BaseReportAppService<RptGZQuerySumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // CONVERT style 121 gives yyyy-mm-dd hh:mi:ss.mmm, and CHAR(10) keeps only yyyy-mm-dd,
            // so all times on one day group together. The GROUP BY must repeat that exact
            // expression. pay_amt sums only pay_flag '1' rows, while yy_amt subtracts pay_amt
            // (NULL as 0) from the sale_amt of every row. Example for one branch and day: sale
            // 100, paid 100, flag '1', plus sale 50 with NULL pay_amt and flag '0', gives sale_amt
            // 150, pay_amt 100, yy_amt 50. branch_name is NULL when the full branch_no has no
            // t_bd_branch_info match.
            string sql = @" 
SELECT  t_rm_gzcustomer.branch_no ,
        t_bd_branch_info.branch_name ,
        oper_date = CONVERT(CHAR(10), t_rm_gzcustomer.oper_date, 121),
        sale_amt = SUM(t_rm_gzcustomer.sale_amt)  ,
        pay_amt = SUM(CASE WHEN t_rm_gzcustomer.pay_flag = '1' THEN t_rm_gzcustomer.pay_amt ELSE 0 END),
        yy_amt = SUM(t_rm_gzcustomer.sale_amt - ISNULL(t_rm_gzcustomer.pay_amt, 0))
FROM    t_rm_gzcustomer
        LEFT JOIN t_bd_branch_info  ON t_rm_gzcustomer.branch_no=t_bd_branch_info.branch_no
{0}
GROUP BY t_rm_gzcustomer.branch_no ,t_bd_branch_info.branch_name,convert(char(10),t_rm_gzcustomer.oper_date,121)";
            // Stays empty when no condition applies and the operator is 1001.
            StringBuilder strBuilder = new StringBuilder();

            // A condition applies only when its key exists and is non-blank after Trim, the same
            // test GetParams uses. A JSON null value makes Trim throw.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Rows are filtered and grouped by oper_date.
                strBuilder.Append(" AND t_rm_gzcustomer.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.oper_date <= @endDate ");
            }
            // The % added in GetParams makes these LIKE clauses prefix matches: cust_no 'C1'
            // matches 'C1' and 'C105'.
            if (conditions.ContainsKey("flow_no")
                && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("pay_no")
                && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.oper_id LIKE @pay_no");
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of branch_no, without a wildcard.
                strBuilder.Append(" AND LEFT(t_rm_gzcustomer.branch_no,4)=@branch_no");
            }
            if (conditions.ContainsKey("cust_man")
                && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.cust_man LIKE @cust_man");
            }
            if (conditions.ContainsKey("cust_name")
                && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("cust_no")
                && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.temp_cust_no LIKE @cust_no");
            }

            // Spliced unquoted into the SQL below, so it must be one value after = or in the
            // subquery, or a list inside IN(...).
            string currentBranchHeader = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips the branch restriction.
            if (currentOperId != "1001")
            {
                // For a branch other than '0000', an empty grant value forces 1=2 and an empty
                // result. Otherwise the prefix must equal the grant value, or, when IsBranchHeader
                // holds, lie among the branches headed by it or the trade_type '1' branch with
                // that number.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(currentBranchHeader))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            strBuilder.Append(" AND left(t_rm_gzcustomer.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchHeader + " or (trade_type = '1' and branch_no =" + currentBranchHeader + ") )");
                        }
                        else
                        {
                            strBuilder.Append(" AND left(t_rm_gzcustomer.branch_no,4)=" + currentBranchHeader);
                        }
                    }
                    else
                    {
                        strBuilder.Append(" AND 1=2");
                    }
                }
                else if ((currentBranchNo == "0000") && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(currentBranchHeader))
                    {
                        strBuilder.Append(" AND left(t_rm_gzcustomer.branch_no,4) IN(" + currentBranchHeader + ")");
                        strBuilder.Append(" AND left(t_rm_gzcustomer.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strBuilder.Append(" AND 1=2");
                    }
                }
                else if ((currentBranchNo == "0000"))
                {
                    if (!string.IsNullOrEmpty(currentBranchHeader))
                    {
                        strBuilder.Append(" AND left(t_rm_gzcustomer.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strBuilder.Append(" AND 1=2");
                    }
                }

            }

            // With no clauses, {0} becomes empty and the GROUP BY follows the FROM directly.
            string whereString = strBuilder.Length > 0
                ? string.Format(" WHERE 1=1 {0}", strBuilder.ToString())
                : "";

            string executeSql = string.Format(sql, whereString);

            return executeSql;
        }



        /// <summary>
        /// Totals the three per-day sums again over the grouped rows, and the aliases keep each
        /// column name.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_amt) AS sale_amt,SUM(pay_amt) AS pay_amt,SUM(yy_amt) AS yy_amt";
        }

        /// <summary>
        /// Results default to ordering by branch_no; rows of one branch then appear together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The converted value becomes the lower bound as is. The fixed floor stays only if
                // the conversion yields null.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    paramBeginDate = beginDate.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", paramBeginDate));
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {

                    // If endDate is today or later and time is supplied, the bound is time itself.
                    // Otherwise a day D becomes D 23:59:59, so records on D still fall inside the
                    // range.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        paramEndDate = (DateTime)time;
                    }
                    else
                    {
                        var time1 = ((DateTime)endDate).AddHours(23);
                        paramEndDate = time1.AddMinutes(59).AddSeconds(59);
                    }

                }
                paramList.Add(new SqlParameter("@endDate", paramEndDate));
            }

            if (conditions.ContainsKey("flow_no")
                && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // The % suffix makes flow_no a prefix match.
                paramList.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Exact value, compared with = to the four-character branch prefix.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("cust_no")
                && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@cust_no", conditions["cust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_name")
                && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_man")
                && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@cust_man", conditions["cust_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_no")
                && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                // The prefix pattern for the pay_no LIKE clause, which the SQL compares against
                // oper_id.
                paramList.Add(new SqlParameter("@pay_no", conditions["pay_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }
    /// <summary>
    /// One branch-day row. oper_date is a string because the query returns the CHAR(10) day text,
    /// not a datetime.
    /// </summary>
    public class RptGZQuerySumDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// Sum of pay_amt over pay_flag '1' records of that branch and day.
        /// </summary>
        public decimal? pay_amt { get; set; }
        /// <summary>
        /// Sale amount minus paid amount, summed over every record of the day regardless of
        /// pay_flag.
        /// </summary>
        public decimal? yy_amt { get; set; }

    }
}
