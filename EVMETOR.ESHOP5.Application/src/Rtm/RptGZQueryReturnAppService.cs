/*
 * Builds the SQL Server query and parameters for a listing of t_rm_gzcustomer records whose
 * pay_flag is '1', dated by pay_date, with the pay_no condition matched against the pay_no column.
 * GetSqlString produces the SELECT with the fixed pay_flag clause, one clause per non-blank search
 * condition, and a branch restriction based on the caller's operator, branch and area. GetParams
 * supplies the matching @ parameters under the same per-key test. GetSumSqlString totals both
 * sale_amt and pay_amt, and each result row fills RptGZQueryReturnDTO.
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
    /// Paid-record listing that uses the same SELECT and branch rules as the unpaid query, but
    /// filters to pay_flag '1' and applies the date range to pay_date.
    /// </summary>
    public class RptGZQueryReturnAppService : BaseReportAppService<RptGZQueryReturnDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the WHERE text through string.Format, so a literal brace in this SQL
            // would need doubling. Payment flows are reduced to one row per flow_no with
            // max(sale_man) before the join, which keeps one output row per customer record.
            // pay_no, pay_amt and pay_date pass through unchanged, and oper_id shows pay_oper
            // whenever that column is set.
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
            // Each appended condition begins with AND and relies on the 1=1 placed in front of the
            // whole list.
            StringBuilder strBuilder = new StringBuilder();

            // Only pay_flag '1' rows pass this clause, so the CASE in the SELECT always yields its
            // second label here.
            strBuilder.Append(" AND t_rm_gzcustomer.pay_flag='1' ");
            // A key counts only if present and non-blank after Trim, matching GetParams exactly. A
            // JSON null value makes ToObject<string> return null, and Trim then throws.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The range is tested on pay_date, so rows with a NULL pay_date drop out whenever
                // either bound is given.
                strBuilder.Append(" AND t_rm_gzcustomer.pay_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.pay_date <= @endDate ");
            }
            if (conditions.ContainsKey("flow_no")
                && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                strBuilder.Append(" AND t_rm_gzcustomer.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("pay_no")
                && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                // Prefix match on pay_no, since GetParams appends % to the trimmed value.
                strBuilder.Append(" AND t_rm_gzcustomer.pay_no LIKE @pay_no");
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Exact match on the first four characters: '0101' selects stored branches '0101'
                // and '010105'.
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

            // The grant value is concatenated into the SQL unquoted. It must fit each position
            // below: one value after = or in the subquery, or a list inside IN(...).
            string currentBranchHeader = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // No branch restriction for operator 1001.
            if (currentOperId != "1001")
            {
                // For a branch other than '0000', an empty grant value adds 1=2, and no rows come
                // back. When IsBranchHeader holds, the subquery admits the branches headed by the
                // grant value plus the trade_type '1' branch with that number. Otherwise the
                // prefix must equal the grant value.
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

            // The pay_flag clause is always present, so this branch always yields a WHERE.
            string whereString = strBuilder.Length > 0
                ? string.Format(" WHERE 1=1 {0}", strBuilder.ToString())
                : "";

            string executeSql = string.Format(sql, whereString);

            return executeSql;
        }



        /// <summary>
        /// Totals both amounts, and the aliases keep the column names sale_amt and pay_amt.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_amt) AS sale_amt,SUM(pay_amt) AS pay_amt";
        }

        /// <summary>
        /// Results default to ordering by the flow_no output column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The converted value, time part included, becomes the lower bound. The fixed
                // floor stays only when the conversion yields null.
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
                // The ceiling stays only when the conversion yields null.
                DateTime paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When endDate is today or later and time is supplied, time becomes the bound,
                    // so a future end date is capped at time too. An end day D before today
                    // becomes D 00:00 + 23h + 59m + 59s = D 23:59:59, which covers the whole day
                    // up to its last second.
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
                // Trailing % makes the flow_no LIKE a prefix match.
                paramList.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is passed without a wildcard, because the SQL compares it with = to a
                // four-character prefix.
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
                // The prefix pattern for the pay_no LIKE clause.
                paramList.Add(new SqlParameter("@pay_no", conditions["pay_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }


    /// <summary>
    /// One paid row. Most properties share their names with the SELECT's aliases, and pay_amt and
    /// pay_no carry the payment columns.
    /// </summary>
    public class RptGZQueryReturnDTO : BaseReportDTO
    {
        public string flow_no { get; set; }
        /// <summary>
        /// Json.NET reads and writes this nullable date through EvmetorDateTimeConverter.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? pay_amt { get; set; }
        public string pay_no { get; set; }
        public string cust_no { get; set; }
        public string cust_name { get; set; }
        public string cust_man { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
    }
}
