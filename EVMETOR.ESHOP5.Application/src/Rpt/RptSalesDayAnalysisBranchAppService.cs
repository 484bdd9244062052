/*
 * Builds a one-month report of daily sales and profit with one row per store, summing the amt_n
 * and prof_n day columns of RptSalesDayAnalysis grouped by branch and adding the branch name. It
 * supplies the base report class with two routes. One is a stored-procedure call whose only input
 * is a month string. The other is a grouped SELECT whose WHERE text combines optional month,
 * branch and area filters with a filter on the operator's granted branches. The @name placeholders
 * written by GetSqlString and the parameters created by GetParams are chosen by identical tests on
 * the same keys, so the two must change together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    #region DTO
    /// <summary>
    /// One output row per store. Property names equal the column aliases written by GetSqlString
    /// and GetSumSqlString. The day columns are nullable because SQL SUM over only NULL values
    /// yields NULL.
    /// </summary>
    public class RptSalesDayAnalysisBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// Filled from a.branch_no, the grouping key.
        /// </summary>
        public string group_no { get; set; }
        /// <summary>
        /// Comes through a left join, so it is NULL when the branch number has no row in
        /// t_bd_branch_info.
        /// </summary>
        public string group_name { get; set; }
        /// <summary>
        /// Sales of day 1. Each amt_n holds day n and is NULL for a store when every one of its
        /// rows is NULL on that day.
        /// </summary>
        public decimal? amt_1 { get; set; }
        public decimal? amt_2 { get; set; }
        public decimal? amt_3 { get; set; }
        public decimal? amt_4 { get; set; }
        public decimal? amt_5 { get; set; }
        public decimal? amt_6 { get; set; }
        public decimal? amt_7 { get; set; }
        public decimal? amt_8 { get; set; }
        public decimal? amt_9 { get; set; }
        public decimal? amt_10 { get; set; }
        public decimal? amt_11 { get; set; }
        public decimal? amt_12 { get; set; }
        public decimal? amt_13 { get; set; }
        public decimal? amt_14 { get; set; }
        public decimal? amt_15 { get; set; }
        public decimal? amt_16 { get; set; }
        public decimal? amt_17 { get; set; }
        public decimal? amt_18 { get; set; }
        public decimal? amt_19 { get; set; }
        public decimal? amt_20 { get; set; }
        public decimal? amt_21 { get; set; }
        public decimal? amt_22 { get; set; }
        public decimal? amt_23 { get; set; }
        public decimal? amt_24 { get; set; }
        public decimal? amt_25 { get; set; }
        public decimal? amt_26 { get; set; }
        public decimal? amt_27 { get; set; }
        public decimal? amt_28 { get; set; }
        public decimal? amt_29 { get; set; }
        public decimal? amt_30 { get; set; }
        public decimal? amt_31 { get; set; }
        /// <summary>
        /// Built with isnull on every day, so days 1 to 31 of 10, NULL and 5 with the rest NULL
        /// give 15, not NULL.
        /// </summary>
        public decimal? month_sum_amt { get; set; }
        /// <summary>
        /// Profit of day 1. Each prof_n follows the same NULL rule as amt_n.
        /// </summary>
        public decimal? prof_1 { get; set; }
        public decimal? prof_2 { get; set; }
        public decimal? prof_3 { get; set; }
        public decimal? prof_4 { get; set; }
        public decimal? prof_5 { get; set; }
        public decimal? prof_6 { get; set; }
        public decimal? prof_7 { get; set; }
        public decimal? prof_8 { get; set; }
        public decimal? prof_9 { get; set; }
        public decimal? prof_10 { get; set; }
        public decimal? prof_11 { get; set; }
        public decimal? prof_12 { get; set; }
        public decimal? prof_13 { get; set; }
        public decimal? prof_14 { get; set; }
        public decimal? prof_15 { get; set; }
        public decimal? prof_16 { get; set; }
        public decimal? prof_17 { get; set; }
        public decimal? prof_18 { get; set; }
        public decimal? prof_19 { get; set; }
        public decimal? prof_20 { get; set; }
        public decimal? prof_21 { get; set; }
        public decimal? prof_22 { get; set; }
        public decimal? prof_23 { get; set; }
        public decimal? prof_24 { get; set; }
        public decimal? prof_25 { get; set; }
        public decimal? prof_26 { get; set; }
        public decimal? prof_27 { get; set; }
        public decimal? prof_28 { get; set; }
        public decimal? prof_29 { get; set; }
        public decimal? prof_30 { get; set; }
        public decimal? prof_31 { get; set; }
        /// <summary>
        /// Computed like month_sum_amt over the profit columns.
        /// </summary>
        public decimal? month_sum_prof { get; set; }

    }
    #endregion

    /// <summary>
    /// Daily breakdown of sales and profit per store for one month. Columns amt_1 to amt_31 and
    /// prof_1 to prof_31 hold days 1 to 31, and the days a short month does not have are part of
    /// the layout too.
    /// </summary>
    public class RptSalesDayAnalysisBranchAppService : BaseReportAppService<RptSalesDayAnalysisBranchDTO>
    {
        protected override string GetSPSqlString()
        {
            return "exec sp_RptSalesDayAnalysis @create_month";
        }

        /// <summary>
        /// Of its arguments, only conditions is read. The month string is passed to the procedure
        /// as given, without parsing, and only a create_month value is trimmed. A query_time value
        /// goes through untrimmed.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
        // This takes create_month when it is filled, else query_time. A present but JSON-null query_time token is a non-null
        // JToken, so it is converted as it stands. When the key is missing, the current month is
        // used in yyyy-MM form.
        string createMonth = conditions.ContainsKey("create_month") && conditions["create_month"] != null && !string.IsNullOrWhiteSpace(conditions["create_month"].ToObject<string>()) ? conditions["create_month"].ToObject<string>().Trim()
            : conditions.ContainsKey("query_time") && conditions["query_time"] != null? conditions["query_time"].ToObject<string>() : DateTime.Now.ToString("yyyy-MM");

        // The name must equal the placeholder in the exec string.
        listParams.Add(new SqlParameter("@create_month", createMonth));
            return listParams;
        }

        /// <summary>
        /// The SELECT template ends with a {0} placeholder that is filled with the WHERE text at
        /// the end. Filters are collected as " AND ..." fragments in sbCondition, and the grant
        /// filter depends on operator, branch number and area login.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
            // Rows are grouped per branch, so item-level rows are added into one line per store.
            // The join to t_bd_item_info adds no selected column.
            sbSql.Append("SELECT group_no=a.branch_no, group_name=d.branch_name, sum(amt_1)  as amt_1, sum(amt_2)  as amt_2, sum(amt_3)  as amt_3, sum(amt_4)  as amt_4, sum(amt_5)  as amt_5, sum(amt_6)  as amt_6, sum(amt_7)  as amt_7, sum(amt_8)  as amt_8,");
            // Each day column is an independent SUM. A store can therefore have NULL on some days
            // and numbers on others.
            sbSql.Append(" sum(amt_9)  as amt_9, sum(amt_10) as amt_10,sum(amt_11) as amt_11,sum(amt_12) as amt_12,sum(amt_13) as amt_13,sum(amt_14) as amt_14,");
            sbSql.Append(" sum(amt_15) as amt_15,sum(amt_16) as amt_16,sum(amt_17) as amt_17,sum(amt_18) as amt_18,sum(amt_19) as amt_19,sum(amt_20) as amt_20,sum(amt_21) as amt_21,sum(amt_22) as amt_22,");
            sbSql.Append(" sum(amt_23) as amt_23,sum(amt_24) as amt_24,sum(amt_25) as amt_25,sum(amt_26) as amt_26,sum(amt_27) as amt_27,sum(amt_28) as amt_28,sum(amt_29) as amt_29,sum(amt_30) as amt_30,sum(amt_31) as amt_31,");
            // Inside SQL, adding a NULL day yields NULL, so each empty day is counted as zero
            // before the days are added into month_sum_amt.
            sbSql.Append(" sum(isnull(amt_1,0)+isnull(amt_2,0)+isnull(amt_3,0)+isnull(amt_4,0)+isnull(amt_5,0)+isnull(amt_6,0)+isnull(amt_7,0)+isnull(amt_8,0)+isnull(amt_9,0)+isnull(amt_10,0)+isnull(amt_11,0)+isnull(amt_12,0)+isnull(amt_13,0)+isnull(amt_14,0)+isnull(amt_15,0)+isnull(amt_16,0)+isnull(amt_17,0)+isnull(amt_18,0)+isnull(amt_19,0)+isnull(amt_20,0)+isnull(amt_21,0)+isnull(amt_22,0)+isnull(amt_23,0)+isnull(amt_24,0)+isnull(amt_25,0)+isnull(amt_26,0)+isnull(amt_27,0)+isnull(amt_28,0)+isnull(amt_29,0)+isnull(amt_30,0)+isnull(amt_31,0)) as month_sum_amt,");

            // Line breaks in this text rely on leading spaces and commas. The last profit fragment
            // ends without a comma because the month total that follows starts with its own comma.
            sbSql.Append(" sum(prof_1)  as prof_1, sum(prof_2)  as prof_2,  sum(prof_3)  as prof_3,  sum(prof_4)  as prof_4,");
            sbSql.Append(" sum(prof_5)  as prof_5,  sum(prof_6)  as prof_6,  sum(prof_7)  as prof_7,  sum(prof_8)  as prof_8,  sum(prof_9)  as prof_9,  sum(prof_10) as prof_10, ");
            sbSql.Append(" sum(prof_11) as prof_11, sum(prof_12) as prof_12, sum(prof_13) as prof_13, sum(prof_14) as prof_14, sum(prof_15) as prof_15, sum(prof_16) as prof_16, ");
            sbSql.Append(" sum(prof_17) as prof_17, sum(prof_18) as prof_18, sum(prof_19) as prof_19, sum(prof_20) as prof_20, ");
            sbSql.Append(" sum(prof_21) as prof_21, sum(prof_22) as prof_22, sum(prof_23) as prof_23, sum(prof_24) as prof_24, ");
            sbSql.Append(" sum(prof_25) as prof_25, sum(prof_26) as prof_26, sum(prof_27) as prof_27, sum(prof_28) as prof_28, sum(prof_29) as prof_29, sum(prof_30) as prof_30, sum(prof_31) as prof_31 ");
            // Profit is totalled the same way as the amounts, so a NULL in any prof_n column also
            // counts as zero in month_sum_prof.
            sbSql.Append(" ,sum(isnull(prof_1,0)+isnull(prof_2,0)+isnull(prof_3,0)+isnull(prof_4,0)+isnull(prof_5,0)+isnull(prof_6,0)+isnull(prof_7,0)+isnull(prof_8,0)+isnull(prof_9,0)+isnull(prof_10,0)+isnull(prof_11,0)+isnull(prof_12,0)+isnull(prof_13,0)+isnull(prof_14,0)+isnull(prof_15,0)+isnull(prof_16,0)+isnull(prof_17,0)+isnull(prof_18,0)+isnull(prof_19,0)+isnull(prof_20,0)+isnull(prof_21,0)+isnull(prof_22,0)+isnull(prof_23,0)+isnull(prof_24,0)+isnull(prof_25,0)+isnull(prof_26,0)+isnull(prof_27,0)+isnull(prof_28,0)+isnull(prof_29,0)+isnull(prof_30,0)+isnull(prof_31,0)) as month_sum_prof");

            // Both joins are left joins, so sales rows with no matching branch or item are kept.
            // The {0} receives the WHERE and GROUP BY text.
            sbSql.Append("  FROM RptSalesDayAnalysis a left join t_bd_branch_info d on a.branch_no=d.branch_no left join t_bd_item_info c on a.item_no = c.item_no {0}");

            // Every fragment starts with AND because it is placed after "where 1=1".
            StringBuilder sbCondition = new StringBuilder();

            // This test must match the one in GetParams. Unlike GetSPParams, there is no fallback
            // to query_time or the current month: without create_month, rows of every month in the
            // table are grouped together.
            if (conditions.ContainsKey("create_month") && !string.IsNullOrEmpty(conditions["create_month"].ToObject<string>().Trim()))
            {
                // Slashes in oper_month are turned into dashes so that a stored "2024/03" matches
                // a parameter "2024-03".
                sbCondition.Append(" AND Replace(a.oper_month,'/','-')=@create_month");
            }
            // The trailing "%" comes from GetParams. A branch_no of "01" therefore matches every
            // branch number that starts with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // branch_area is matched against the class number as a prefix, with the "%" added
                // in GetParams.
                sbCondition.Append(" AND d.branch_clsno like @branch_area ");
            }

            // Called before the administrator check, so it also runs for operator "1001", whose
            // result is never used. Depending on the case below, the returned text is spliced in
            // as a single value or as the contents of an IN list.
            string belongBranchNo = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // For "1001" no grant fragment is added, and only the optional filters and GROUP BY
            // apply.
            if (currentOperId != "1001") // 默认管理员，无需权限控制
            {
                // The grant filters compare only the first four characters of a.branch_no. A
                // branch number of 000101 is compared as 0001.
                if (currentBranchNo != "0000") //不是总部
                {
                    // A chain-header branch sees its own group and joint-operation stores. Any
                    // other branch sees only branch numbers whose first four characters equal the
                    // granted value.
                    if (!string.IsNullOrEmpty(belongBranchNo))
                    {
                         // The grant filter is the same as in the monthly analysis. The number is
                         // spliced into the SQL text, not passed as a parameter.
                         if (this.IsBranchHeader(currentBranchNo)) // 总代理
                            sbCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + belongBranchNo + " or (trade_type = '1' and branch_no =" + belongBranchNo + ") )");
                        else   //分店查询
                            sbCondition.Append(" AND left(a.branch_no,4)=" + belongBranchNo);
                    }
                    else
                    {
                        // An empty grant list forces an empty result.
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)// 总部并且为切换大区,
                {
                    // For headquarters switched into an area, the grant text must be a comma list
                    // that is valid inside IN(...).
                    if (!string.IsNullOrEmpty(belongBranchNo))
                    {
                        sbCondition.Append(" AND left(a.branch_no,4) IN(" + belongBranchNo + ")");
                        // Stores with trade_type '1' are removed even if they appear in the grant
                        // list.
                        sbCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        // An empty grant list returns no rows for an area login as well.
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000") //总部
                {
                    // Here the grant text is only tested for emptiness and is not placed in the
                    // SQL. The filter keeps only stores whose header is '0000' and whose
                    // trade_type is not '1'.
                    if (!string.IsNullOrEmpty(belongBranchNo))
                    {
                        // 单体分店跟做联营的不显示
                        sbCondition.Append(" AND left(a.branch_no,4) " +
                                                    "NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        // An empty grant list returns no rows for headquarters as well.
                        sbCondition.Append(" AND 1=2");
                    }
                }
            }

            // GROUP BY is appended to the condition text. The condition text is therefore never
            // empty, WHERE is always produced, and GROUP BY must stay the last step.
            sbCondition.Append(" GROUP BY a.branch_no, d.branch_name");
            string whereSql = sbCondition.Length > 0 ? string.Format("where 1=1 {0}", sbCondition) : "";
            // The SQL template passes through string.Format, so any literal brace added to it
            // later must be doubled, or the call throws a FormatException.
            string sql = string.Format(sbSql.ToString(), whereSql);
            return sql;
        }

        /// <summary>
        /// Only a select list, with no FROM. It names month_sum_amt and month_sum_prof, which exist
        /// only as aliases in GetSqlString's output, so renaming an alias there breaks these
        /// totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The totals row adds up the grouped columns, including the month totals, with the
            // same per-day order as the main query.
            return  @"  SUM(amt_1) AS amt_1,
                     SUM(amt_2) AS amt_2,
                     SUM(amt_3) AS amt_3,
                     SUM(amt_4) AS amt_4,
                     SUM(amt_5) AS amt_5,
                     SUM(amt_6) AS amt_6,
                     SUM(amt_7) AS amt_7,
                     SUM(amt_8) AS amt_8,
                     SUM(amt_9) AS amt_9,
                     SUM(amt_10) AS amt_10,
                     SUM(amt_11) AS amt_11,
                     SUM(amt_12) AS amt_12,
                     SUM(amt_13) AS amt_13,
                     SUM(amt_14) AS amt_14,
                     SUM(amt_15) AS amt_15,
                     SUM(amt_16) AS amt_16,
                     SUM(amt_17) AS amt_17,
                     SUM(amt_18) AS amt_18,
                     SUM(amt_19) AS amt_19,
                     SUM(amt_20) AS amt_20,
                     SUM(amt_21) AS amt_21,
                     SUM(amt_22) AS amt_22,
                     SUM(amt_23) AS amt_23,
                     SUM(amt_24) AS amt_24,
                     SUM(amt_25) AS amt_25,
                     SUM(amt_26) AS amt_26,
                     SUM(amt_27) AS amt_27,
                     SUM(amt_28) AS amt_28,
                     SUM(amt_29) AS amt_29,
                     SUM(amt_30) AS amt_30,
                     SUM(amt_31) AS amt_31,
                     SUM(month_sum_amt) AS month_sum_amt,

                     SUM(prof_1) AS prof_1,
                     SUM(prof_2) AS prof_2,
                     SUM(prof_3) AS prof_3,
                     SUM(prof_4) AS prof_4,
                     SUM(prof_5) AS prof_5,
                     SUM(prof_6) AS prof_6,
                     SUM(prof_7) AS prof_7,
                     SUM(prof_8) AS prof_8,
                     SUM(prof_9) AS prof_9,
                     SUM(prof_10) AS prof_10,
                     SUM(prof_11) AS prof_11,
                     SUM(prof_12) AS prof_12,
                     SUM(prof_13) AS prof_13,
                     SUM(prof_14) AS prof_14,
                     SUM(prof_15) AS prof_15,
                     SUM(prof_16) AS prof_16,
                     SUM(prof_17) AS prof_17,
                     SUM(prof_18) AS prof_18,
                     SUM(prof_19) AS prof_19,
                     SUM(prof_20) AS prof_20,
                     SUM(prof_21) AS prof_21,
                     SUM(prof_22) AS prof_22,
                     SUM(prof_23) AS prof_23,
                     SUM(prof_24) AS prof_24,
                     SUM(prof_25) AS prof_25,
                     SUM(prof_26) AS prof_26,
                     SUM(prof_27) AS prof_27,
                     SUM(prof_28) AS prof_28,
                     SUM(prof_29) AS prof_29,
                     SUM(prof_30) AS prof_30,
                     SUM(prof_31) AS prof_31
                     ,SUM(month_sum_prof) AS month_sum_prof
                     ";
        }

        /// <summary>
        /// Sorted by the output alias group_no, because a.branch_no is not a column of the grouped
        /// result.
        /// </summary>
        protected override string GetDefaultSort()
        {
            // group_no is the alias of branch_no, so the sort uses the output name.
            return "group_no asc";
        }

        /// <summary>
        /// Adds a parameter only for keys that pass the same test as in GetSqlString. The time
        /// argument is not read.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A create_month of " 2024-03 " is sent as "2024-03".
            if (conditions.ContainsKey("create_month") && !string.IsNullOrEmpty(conditions["create_month"].ToObject<string>().Trim()))
            {
                // The month is trimmed here, so a padded value still matches the dash-normalised
                // oper_month.
                parameters.Add(new SqlParameter("@create_month", conditions["create_month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A branch_no of " 01 " becomes "01%", a prefix match for the LIKE in
                // GetSqlString.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // A branch_area of "1" becomes "1%", matching every class number that starts with
                // 1.
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            // Empty when none of the three keys has a value. This matches a WHERE with no @
            // placeholders.
            return parameters;
        }
    }
}
