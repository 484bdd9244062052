/*
 * Builds the SQL for a per-brand monthly report that sums daily amounts and daily profits for days
 * 1 to 31 by item brand, with a month total for each. The class overrides four hooks of
 * BaseReportAppService: GetSqlString gives the grouped query, GetParams gives values for its @
 * placeholders, GetSumSqlString gives a totals column list, and GetDefaultSort gives the ordering.
 * GetSqlString and GetParams test the same three condition keys in the same way, so each
 * placeholder written into the SQL gets a matching parameter. Branch access rules do not use
 * parameters; they are written into the SQL text directly.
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
    /// <summary>
    /// Report service for brand rows; the generic argument ties the query's output columns to
    /// RptSalesDayAnalysisBrandDTO.
    /// </summary>
    public class RptSalesDayAnalysisBrandAppService : BaseReportAppService<RptSalesDayAnalysisBrandDTO>
    {
        /// <summary>
        /// Returns the full SELECT with its WHERE and GROUP BY filled in. conditions carries the
        /// user's optional filters, which become parameters; the current-operator arguments drive
        /// the branch access rules, which become literal SQL.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlSelect = new StringBuilder();
            // Each sum(amt_n) skips NULLs for that day and yields NULL when a brand has no value
            // that day, while the month totals wrap each day in isnull first. The left joins keep
            // sales rows whose item or brand is missing, and such rows collect in a group whose
            // group_no is NULL. The {0} at the end receives the WHERE and GROUP BY text through
            // string.Format, so any literal brace added to this SQL must be doubled.
            sqlSelect.Append(@"SELECT group_no=b.item_brand, group_name=c.item_brandname, sum(amt_1)  as amt_1, sum(amt_2)  as amt_2, sum(amt_3)  as amt_3, sum(amt_4)  as amt_4, sum(amt_5)  as amt_5, sum(amt_6)  as amt_6, sum(amt_7)  as amt_7, sum(amt_8)  as amt_8,"
                + " sum(amt_9)  as amt_9, sum(amt_10) as amt_10,sum(amt_11) as amt_11,sum(amt_12) as amt_12,sum(amt_13) as amt_13,sum(amt_14) as amt_14,"
                + " sum(amt_15) as amt_15,sum(amt_16) as amt_16,sum(amt_17) as amt_17,sum(amt_18) as amt_18,sum(amt_19) as amt_19,sum(amt_20) as amt_20,sum(amt_21) as amt_21,sum(amt_22) as amt_22,"
                + " sum(amt_23) as amt_23,sum(amt_24) as amt_24,sum(amt_25) as amt_25,sum(amt_26) as amt_26,sum(amt_27) as amt_27,sum(amt_28) as amt_28,sum(amt_29) as amt_29,sum(amt_30) as amt_30,sum(amt_31) as amt_31,"
                + " sum(isnull(amt_1,0)+isnull(amt_2,0)+isnull(amt_3,0)+isnull(amt_4,0)+isnull(amt_5,0)+isnull(amt_6,0)+isnull(amt_7,0)+isnull(amt_8,0)+isnull(amt_9,0)+isnull(amt_10,0)+isnull(amt_11,0)+isnull(amt_12,0)+isnull(amt_13,0)+isnull(amt_14,0)+isnull(amt_15,0)+isnull(amt_16,0)+isnull(amt_17,0)+isnull(amt_18,0)+isnull(amt_19,0)+isnull(amt_20,0)+isnull(amt_21,0)+isnull(amt_22,0)+isnull(amt_23,0)+isnull(amt_24,0)+isnull(amt_25,0)+isnull(amt_26,0)+isnull(amt_27,0)+isnull(amt_28,0)+isnull(amt_29,0)+isnull(amt_30,0)+isnull(amt_31,0)) as month_sum_amt,"
                //毛利
                + @" sum(prof_1)  as prof_1, sum(prof_2)  as prof_2,  sum(prof_3)  as prof_3,  sum(prof_4)  as prof_4,"
                + @" sum(prof_5)  as prof_5,  sum(prof_6)  as prof_6,  sum(prof_7)  as prof_7,  sum(prof_8)  as prof_8,  sum(prof_9)  as prof_9,  sum(prof_10) as prof_10, "
                + @" sum(prof_11) as prof_11, sum(prof_12) as prof_12, sum(prof_13) as prof_13, sum(prof_14) as prof_14, sum(prof_15) as prof_15, sum(prof_16) as prof_16, "
                + @" sum(prof_17) as prof_17, sum(prof_18) as prof_18, sum(prof_19) as prof_19, sum(prof_20) as prof_20, "
                + @" sum(prof_21) as prof_21, sum(prof_22) as prof_22, sum(prof_23) as prof_23, sum(prof_24) as prof_24, "
                + @" sum(prof_25) as prof_25, sum(prof_26) as prof_26, sum(prof_27) as prof_27, sum(prof_28) as prof_28, sum(prof_29) as prof_29, sum(prof_30) as prof_30, sum(prof_31) as prof_31 "
                + @" ,sum(isnull(prof_1,0)+isnull(prof_2,0)+isnull(prof_3,0)+isnull(prof_4,0)+isnull(prof_5,0)+isnull(prof_6,0)+isnull(prof_7,0)+isnull(prof_8,0)+isnull(prof_9,0)+isnull(prof_10,0)+isnull(prof_11,0)+isnull(prof_12,0)+isnull(prof_13,0)+isnull(prof_14,0)+isnull(prof_15,0)+isnull(prof_16,0)+isnull(prof_17,0)+isnull(prof_18,0)+isnull(prof_19,0)+isnull(prof_20,0)+isnull(prof_21,0)+isnull(prof_22,0)+isnull(prof_23,0)+isnull(prof_24,0)+isnull(prof_25,0)+isnull(prof_26,0)+isnull(prof_27,0)+isnull(prof_28,0)+isnull(prof_29,0)+isnull(prof_30,0)+isnull(prof_31,0)) as month_sum_prof"
                + @"  FROM RptSalesDayAnalysis a left join t_bd_branch_info d on a.branch_no=d.branch_no left join t_bd_item_info b on a.item_no = b.item_no "
                + @" left join t_bd_item_brand c on b.item_brand = c.item_brand "
                + @"  {0}");

            // Collects filter clauses, each starting with AND so they can follow the fixed where
            // 1=1 prefix added at the end.
            StringBuilder sqlWhere = new StringBuilder();

            // An absent key or a blank value skips the filter. GetParams repeats the same test,
            // and the two must stay in step: if they differ, the SQL names @create_month with no
            // value, or a value goes unused.
            if (conditions.ContainsKey("create_month")
                    && !string.IsNullOrEmpty(conditions["create_month"].ToObject<string>().Trim()))
            {
                // Slashes in the stored month are turned into dashes before comparing, so a month
                // stored with '/' separators matches a parameter written with '-'.
                sqlWhere.Append(" AND Replace(a.oper_month,'/','-')=@create_month");
            }
            if (conditions.ContainsKey("branch_no")
                    && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, making this a prefix match: a branch_no filter of 01 keeps
                // rows for 0101 and 0102.
                sqlWhere.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area")
                    && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Prefix match on the joined branch's class number. Rows with no matching
                // t_bd_branch_info row have NULL here and drop out whenever this filter is set.
                sqlWhere.Append(" AND d.branch_clsno like @branch_area ");
            }

            #region 门店权限
            // Branches the operator may see. In every restricted case below, an empty result
            // denies all rows rather than lifting the limit.
            string currentLoginBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips this whole block, so no branch restriction is added for it.
            if (currentOperId != "1001")
            {
                // Login at a specific branch. Comparisons use left(a.branch_no,4), so every branch
                // number that shares those four leading characters counts as the same branch.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(currentLoginBranch))
                    {
                        // For a branch header, visible rows belong to branches whose branch_header
                        // is the granted branch, plus the granted branch itself when its
                        // trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // The grant value is placed into the SQL text as is, not as a
                            // parameter, so it has to be in a form SQL Server accepts in these
                            // comparisons.
                            sqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                + currentLoginBranch + " or (trade_type = '1' and branch_no =" + currentLoginBranch + ") )");

                        }
                        else
                        {
                            // A non-header branch sees only rows whose first four characters equal
                            // its granted branch.
                            sqlWhere.Append(" AND left(a.branch_no,4)=" + currentLoginBranch);
                        }
                    }
                    else
                    {
                        // 1=2 is never true, so the report returns no rows when nothing is
                        // granted.
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Area login at branch 0000: the grant value goes inside IN(...), so it is
                    // used as a list of branch values.
                    if (!string.IsNullOrEmpty(currentLoginBranch))
                    {
                        sqlWhere.Append(" AND left(a.branch_no,4) IN(" + currentLoginBranch + ")");
                        // Branches with trade_type '1' are removed even when the granted list
                        // names them.
                        sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Plain 0000 login: the grant value is only checked for being non-empty and is
                    // not placed into the SQL.
                    if (!string.IsNullOrEmpty(currentLoginBranch))
                    {
                        // Excludes any branch whose header is not '0000' or whose trade_type is
                        // '1'; sales whose first four characters match no t_bd_branch_info row are
                        // not in that list and stay in.
                        sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion
            // GROUP BY is appended after every AND clause, so sqlWhere is never empty and the
            // where 1=1 prefix below is always used.
            sqlWhere.Append(" GROUP BY b.item_brand,c.item_brandname ");
            // Example: with only a month filter and operator 1001, this yields where 1=1 AND
            // Replace(a.oper_month,'/','-')=@create_month GROUP BY b.item_brand,c.item_brandname.
            string sWhare = sqlWhere.Length > 0 ? string.Format("where 1=1 {0}", sqlWhere) : "";
            string sql1 = string.Format(sqlSelect.ToString(), sWhare);

            return sql1;

        }

        /// <summary>
        /// Column list of totals over the report's output columns, including the computed
        /// month_sum_amt and month_sum_prof. It has no group_no or group_name, and a renamed alias
        /// in GetSqlString must be renamed here as well.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"  SUM(amt_1) AS amt_1,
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
        /// Orders rows by brand code; in SQL Server the NULL-brand group sorts first in ascending
        /// order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "group_no asc ";
        }


        /// <summary>
        /// time is not used. Values are trimmed in the same way as in the blank test, so
        /// surrounding spaces never reach the query.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, Nullable<DateTime> time)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            if (conditions.ContainsKey("create_month")
                    && !string.IsNullOrEmpty(conditions["create_month"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@create_month", conditions["create_month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no")
                    && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match.
                parameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area")
                    && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Also a prefix match, on d.branch_clsno.
                parameterList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            // The list is empty when no filter is set; the branch access SQL needs no parameters.
            return parameterList;
        }


    }
    /// <summary>
    /// One brand row; its property names match the column aliases produced by GetSqlString and
    /// GetSumSqlString.
    /// </summary>
    public class RptSalesDayAnalysisBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// Brand code from b.item_brand; NULL for sales whose item or brand did not join.
        /// </summary>
        public string group_no { get; set; }
        /// <summary>
        /// Brand name from t_bd_item_brand.
        /// </summary>
        public string group_name { get; set; }
        /// <summary>
        /// amt_1 to amt_31 hold the brand's summed amount for each day number; a day with no value
        /// for the brand stays null rather than 0.
        /// </summary>
        public Decimal? amt_1 { get; set; }
        public Decimal? amt_2 { get; set; }
        public Decimal? amt_3 { get; set; }
        public Decimal? amt_4 { get; set; }
        public Decimal? amt_5 { get; set; }
        public Decimal? amt_6 { get; set; }
        public Decimal? amt_7 { get; set; }
        public Decimal? amt_8 { get; set; }
        public Decimal? amt_9 { get; set; }
        public Decimal? amt_10 { get; set; }
        public Decimal? amt_11 { get; set; }
        public Decimal? amt_12 { get; set; }
        public Decimal? amt_13 { get; set; }
        public Decimal? amt_14 { get; set; }
        public Decimal? amt_15 { get; set; }
        public Decimal? amt_16 { get; set; }
        public Decimal? amt_17 { get; set; }
        public Decimal? amt_18 { get; set; }
        public Decimal? amt_19 { get; set; }
        public Decimal? amt_20 { get; set; }
        public Decimal? amt_21 { get; set; }
        public Decimal? amt_22 { get; set; }
        public Decimal? amt_23 { get; set; }
        public Decimal? amt_24 { get; set; }
        public Decimal? amt_25 { get; set; }
        public Decimal? amt_26 { get; set; }
        public Decimal? amt_27 { get; set; }
        public Decimal? amt_28 { get; set; }
        public Decimal? amt_29 { get; set; }
        public Decimal? amt_30 { get; set; }
        public Decimal? amt_31 { get; set; }
        /// <summary>
        /// Sum over the group of each row's amt_1 to amt_31. A NULL day counts as 0 in the row
        /// total, so the row stays in this sum.
        /// </summary>
        public Decimal? month_sum_amt { get; set; }

        /// <summary>
        /// prof_1 to prof_31 hold the brand's summed profit for each day number, null on days with
        /// no value, just like the amounts.
        /// </summary>
        public Decimal? prof_1 { get; set; }
        public Decimal? prof_2 { get; set; }
        public Decimal? prof_3 { get; set; }
        public Decimal? prof_4 { get; set; }
        public Decimal? prof_5 { get; set; }
        public Decimal? prof_6 { get; set; }
        public Decimal? prof_7 { get; set; }
        public Decimal? prof_8 { get; set; }
        public Decimal? prof_9 { get; set; }
        public Decimal? prof_10 { get; set; }
        public Decimal? prof_11 { get; set; }
        public Decimal? prof_12 { get; set; }
        public Decimal? prof_13 { get; set; }
        public Decimal? prof_14 { get; set; }
        public Decimal? prof_15 { get; set; }
        public Decimal? prof_16 { get; set; }
        public Decimal? prof_17 { get; set; }
        public Decimal? prof_18 { get; set; }
        public Decimal? prof_19 { get; set; }
        public Decimal? prof_20 { get; set; }
        public Decimal? prof_21 { get; set; }
        public Decimal? prof_22 { get; set; }
        public Decimal? prof_23 { get; set; }
        public Decimal? prof_24 { get; set; }
        public Decimal? prof_25 { get; set; }
        public Decimal? prof_26 { get; set; }
        public Decimal? prof_27 { get; set; }
        public Decimal? prof_28 { get; set; }
        public Decimal? prof_29 { get; set; }
        public Decimal? prof_30 { get; set; }
        public Decimal? prof_31 { get; set; }

        /// <summary>
        /// Profit counterpart of month_sum_amt: each NULL day counts as 0 before summing, so a row
        /// with prof_1 of 3 and every other day NULL adds 3.
        /// </summary>
        public decimal? month_sum_prof { get; set; }
    }
}
