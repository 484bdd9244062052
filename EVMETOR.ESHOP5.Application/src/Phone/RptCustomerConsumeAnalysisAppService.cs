/*
 * Builds the parameters and SQL for a phone report that totals store retail sales per parent
 * branch and per day, split into card-holder and walk-in customers. GetParams and GetSqlString
 * read the same conditions with the same test (key present and non-blank after trimming), so each
 * @name the SQL references is one that GetParams adds. Sales count positive and returns negative,
 * and each average is net sale money divided by net original-price value.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    #region 客户销售统计
    /// <summary>
    /// 客户销售统计APP
    /// </summary>
    public class RptCustomerConsumeAnalysisAppService : BasePhoneReportAppService<RptCustomerConsumeAnalysisDTO>
    {
        #region 获得参数值
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>参数</returns>
        [Throw(ExceptionMessage = "客户销售统计参数获取异常")]
        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Captured once so the end-date clamp below uses a single "now".
            DateTime? serverTime = new DateTime?(DateTime.Now);
            List<SqlParameter> parameters = new List<SqlParameter>();
            // This key test must stay identical to the has lambda in GetSqlString, or the SQL
            // names a parameter that was never bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))  //录单开始日期
            {
                DateTime? tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                // A begin date that was sent but parses to null falls back to 1900-01-01, which
                // leaves the lower bound open.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tmpDate.HasValue)
                {
                    beginDate = tmpDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDate) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) //录单结束日期
            {
                DateTime? tmpDate = conditions["endDate"].ToObject<DateTime?>();
                // An end date that parses to null falls back to 9999-01-01, so the upper bound
                // stays open.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tmpDate != null)
                {
                    // An end date now or in the future is clamped to the current time.
                    if (DateTime.Compare(tmpDate.Value, DateTime.Now) >= 0 && serverTime.HasValue)
                    {
                        endDate = serverTime.Value;
                    }
                    else if (tmpDate.Value.TimeOfDay.Ticks > 0) //HH:mm:ss不为0
                    {
                        endDate = tmpDate.Value;
                    }
                    else //HH:mm:ss为0，取当天23:59:59
                    {
                        DateTime tmpEndDate = tmpDate.Value;
                        // A date-only end that is still in the past is stretched to the last
                        // second of that day, e.g. 2020-03-05 00:00:00 becomes 2020-03-05
                        // 23:59:59.
                        endDate = tmpEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate) { SqlDbType = SqlDbType.DateTime });
            }

            // The trailing % turns the LIKE in GetSqlString into a prefix match, e.g. "01" becomes
            // "01%" and matches "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) //机构代码
            {
                // Size 8 truncates the bound value to 8 characters including the trailing %, so a
                // branch prefix longer than 7 characters loses its wildcard.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            return parameters;
        }
        /// <summary>
        /// 排序方式
        /// 非手机端，返回空；手机端，默认排序方式
        /// </summary>
        /// <returns>排序方式</returns>
        /// <summary>
        /// 门店每日零售按会员（有卡号）与散客统计：金额、单数（不同流水号）、平均折扣（售价金额比原价金额）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows are grouped by parent branch name and by the yyyy-mm-dd date text. The join
            // uses the first 4 characters of branch_no, so sub-branches roll up into their parent.
            // sell_way A adds, B subtracts and any other value counts 0. Worked example: a sale of
            // money 90 at original value 100 and a return of money 9 at original value 10 give
            // pos_amt 81, a denominator of 90 and avg_price 0.9. A zero denominator yields 0
            // instead of a division error. Card-holder rows are those with a non-empty card_id,
            // and walk-in rows are all others.
            string sql = @"SELECT c.branch_name, CONVERT(varchar(10), a.oper_date, 120) AS oper_date,
        SUM((case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end)) AS pos_amt, COUNT(DISTINCT a.flow_no) AS sum_qty,
        CASE SUM((case a.sell_way when 'A' then a.source_price * a.sale_qnty when 'B' then -a.source_price * a.sale_qnty else 0 end)) WHEN 0 THEN 0 ELSE SUM((case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end)) / SUM((case a.sell_way when 'A' then a.source_price * a.sale_qnty when 'B' then -a.source_price * a.sale_qnty else 0 end)) END AS avg_price,
        CASE SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN (case a.sell_way when 'A' then a.source_price * a.sale_qnty when 'B' then -a.source_price * a.sale_qnty else 0 end) ELSE 0 END) WHEN 0 THEN 0 ELSE SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN (case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end) ELSE 0 END) / SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN (case a.sell_way when 'A' then a.source_price * a.sale_qnty when 'B' then -a.source_price * a.sale_qnty else 0 end) ELSE 0 END) END AS vip_avg_price,
        CASE SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN 0 ELSE (case a.sell_way when 'A' then a.source_price * a.sale_qnty when 'B' then -a.source_price * a.sale_qnty else 0 end) END) WHEN 0 THEN 0 ELSE SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN 0 ELSE (case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end) END) / SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN 0 ELSE (case a.sell_way when 'A' then a.source_price * a.sale_qnty when 'B' then -a.source_price * a.sale_qnty else 0 end) END) END AS sk_avg_price,
        SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN (case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end) ELSE 0 END) AS vip_sale_amt, SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN 0 ELSE (case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end) END) AS sk_sale_amt,
        COUNT(DISTINCT CASE WHEN isnull(a.card_id,'') <> '' THEN a.flow_no END) AS vip_sale_qty, COUNT(DISTINCT CASE WHEN isnull(a.card_id,'') <> '' THEN NULL ELSE a.flow_no END) AS sk_sale_qty
FROM    t_rm_saleflow a JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4)
WHERE   1=1 {0}
GROUP BY c.branch_name, CONVERT(varchar(10), a.oper_date, 120)";
            // sb collects only AND clauses for slot {0}. Because the template already says WHERE
            // 1=1, an empty sb still leaves valid SQL.
            StringBuilder sb = new StringBuilder();
            // The same present-and-non-blank test as GetParams, so each clause added below has its
            // parameter bound.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sb.Append(" AND a.oper_date >= @beginDate");
            if (has("endDate")) sb.Append(" AND a.oper_date <= @endDate");
            if (has("branch_no")) sb.Append(" AND a.branch_no LIKE @branch_no");
            // Access clauses are appended after the user filters and are tested against
            // a.branch_no. IsBranchHeader is passed as a lambda, so it runs only if AppendGrant
            // invokes it.
            Wsm.WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "a.branch_no");
            // The template has a single placeholder, so every condition must already be in sb at
            // this point.
            return string.Format(sql, sb.ToString());
        }

        protected override string GetDefaultSort()
        {
            // Empty means no default ordering is supplied for this report.
            return string.Empty;
        }
        #endregion
    }
    #endregion
}
