/*
 * Builds the SQL Server query and parameter list for a listing of t_rm_gzcustomer records whose
 * pay_flag is '0', and defines the DTO that each result row fills. GetSqlString assembles the
 * SELECT and its WHERE clause from three sources: the fixed pay_flag test, one clause per
 * non-blank search condition, and a branch restriction based on the caller's operator, branch and
 * area. GetParams supplies a SqlParameter for each @name those clauses use. Both methods test each
 * key the same way (present, and non-blank after Trim), which keeps placeholders and parameters
 * paired. GetSumSqlString and GetDefaultSort give the totals expression and the sort column for
 * the same result columns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row of the unpaid listing. Most properties share their names with the SELECT's column
    /// aliases. pay_flag receives the text label from the CASE expression, not the raw flag.
    /// </summary>
    public class RptGZQueryNotReturnDTO : BaseReportDTO
    {
        public string flow_no { get; set; }
        /// <summary>
        /// The attribute routes Json.NET reading and writing of this nullable date through
        /// EvmetorDateTimeConverter.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public decimal? sale_amt { get; set; }
        public string pay_flag { get; set; }
        public string cust_no { get; set; }
        public string cust_name { get; set; }
        public string cust_man { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
    }

    public class RptGZQueryNotReturnAppService : BaseReportAppService<RptGZQueryNotReturnDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // string.Format replaces {0} with the WHERE text, so any literal brace added to this
            // SQL must be doubled or Format throws. The derived payflow table keeps one row per
            // flow_no (the largest sale_man), so the left join cannot multiply customer rows.
            // sale_name stays NULL when no payment flow or salesman matches. oper_id falls back to
            // the record's own operator when pay_oper is NULL.
            string sql = @" 
SELECT  t_rm_gzcustomer.flow_no ,
        temp_cust_no AS cust_no ,
        dbo.fn_getName_Tel_Show('0',cust_name) as cust_name ,
        dbo.fn_getName_Tel_Show('0',cust_man) as cust_man ,
        t_rm_gzcustomer.oper_date ,
        sale_amt ,
        ( CASE WHEN ISNULL(t_rm_gzcustomer.pay_flag, '0') = '0' THEN '未回款' ELSE '已回款' END ) AS pay_flag ,
        pay_no ,
        pay_amt ,
        pay_date ,
        ISNULL(pay_oper, t_rm_gzcustomer.oper_id) AS oper_id,
        t_rm_payflow.sale_man,
        t_rm_saleman.sale_name
FROM    t_rm_gzcustomer 
left join (select flow_no, max(sale_man) as sale_man from t_rm_payflow group by flow_no) t_rm_payflow on t_rm_gzcustomer.flow_no=t_rm_payflow.flow_no
left join t_rm_saleman on t_rm_payflow.sale_man=t_rm_saleman.sale_id
{0}";
            // Collects the WHERE conditions. Each one starts with AND so that it can follow the
            // 1=1 prefix in any order.
            StringBuilder strBuilder = new StringBuilder();

            // Only rows with pay_flag exactly '0' pass this clause. A NULL pay_flag fails the =
            // test, so such rows are left out even though the CASE would label NULL like '0'.
            // Every returned row therefore gets the CASE's first label.
            strBuilder.Append(" AND t_rm_gzcustomer.pay_flag='0' ");
            // A condition counts only when its key exists and its value is non-blank after Trim.
            // GetParams uses the same test; if the two drift apart, the SQL names a parameter that
            // was never added. A JSON null value makes ToObject<string> return null, and Trim then
            // throws.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range is applied to oper_date, since unpaid rows have no pay_date.
                strBuilder.Append(" AND t_rm_gzcustomer.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.oper_date <= @endDate ");
            }
            // GetParams appends % to the trimmed value, making this a prefix match: flow_no 'A12'
            // matches 'A12' and 'A1205' but not 'XA12'.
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
                // Only the first four characters of the stored branch_no are compared, and
                // @branch_no carries no wildcard. A condition of '0101' matches stored branches
                // '0101' and '010105'.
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

            // The GetGrantBranch result is spliced into the SQL text unquoted rather than passed
            // as a parameter. It must already be valid SQL wherever it lands: a single value after
            // = and inside the subquery, or a list inside IN(...).
            string currentBranchHeader = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction; every other operator falls into one of the
            // three cases below.
            if (currentOperId != "1001")
            {
                // For a branch other than '0000', an empty grant value adds 1=2, so the query
                // returns no rows. Otherwise the four-character prefix must equal the grant value.
                // When IsBranchHeader holds for the current branch, the prefix may instead be any
                // branch whose branch_header equals that value, or the trade_type '1' branch that
                // carries that number.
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

            // strBuilder always holds at least the pay_flag clause here, so a WHERE is always
            // emitted, and 1=1 gives the first AND something to follow.
            string whereString = strBuilder.Length > 0
                ? string.Format(" WHERE 1=1 {0}", strBuilder.ToString())
                : "";

            string executeSql = string.Format(sql, whereString);

            return executeSql;
        }



        /// <summary>
        /// Totals cover sale_amt only, and the alias keeps the column name sale_amt.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_amt) AS sale_amt";
        }

        /// <summary>
        /// Results are ordered by the flow_no output column unless another sort is given.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The converted value is used as is, time part included. The fixed early floor
                // remains only when the conversion yields null.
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
                // The far-future ceiling remains only when the conversion yields null.
                DateTime paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {

                    // An end date of today or later is replaced by time, when time is supplied.
                    // Otherwise the bound moves to the last second of the end day: a past day D at
                    // 00:00 becomes D 23:59:59, so oper_date values on D up to that second still
                    // satisfy <= @endDate.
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
                // The % suffix turns the LIKE in GetSqlString into a prefix match.
                paramList.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // No wildcard here, because branch_no is compared with = against the first four
                // characters.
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
                // @pay_no is added under the same test that GetSqlString uses for its pay_no
                // clause, so the two are always added together.
                paramList.Add(new SqlParameter("@pay_no", conditions["pay_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }
}
