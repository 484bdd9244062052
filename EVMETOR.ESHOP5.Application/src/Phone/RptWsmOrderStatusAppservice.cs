/*
 * Builds the per-sheet wholesale report query and its parameters. GetSqlString assembles a WHERE
 * clause from the request conditions and the operator's branch scope, and GetParams supplies the
 * values for the @ names it used. The two methods test each condition the same way (key present
 * and non-blank after trimming), so a placeholder appears in the SQL only when its parameter is
 * also added. The orderStatus filter is the one exception, because GetSqlString also requires a
 * non-negative number.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    #region using

    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    #endregion using

    /// <summary>
    /// Per-sheet report listing each approved SS wholesale sheet with its branch name, status and
    /// summed detail quantity and amount.
    /// </summary>
    public class RptWsmOrderStatusAppservice : BasePhoneReportAppService<RptWsmOrderStatusDTO>
    {
        /// <summary>
        /// The formatted WHERE text replaces {0} after the last left join, so every filter applies
        /// to master sheet t rather than to the joined detail totals or branch names.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Detail totals are pre-aggregated per sheet in a derived table, so the join gives one
            // row per sheet. Sheets with no detail get null qty and amount.
            var sqlString = @"select i.branch_name,t.sheet_no,t.supcust_no,
                            t.order_status, 
                            a.sheet_amt ,
                            a.qty
                            from t_wm_sheet_master t
                            left join (select tb.sheet_no,sum(tb.real_qty) as qty,sum(tb.real_qty*tb.valid_price) as sheet_amt 
                                      from t_wm_sheet_detail tb  group by tb.sheet_no
                                      ) a on t.sheet_no=a.sheet_no
                            left join t_bd_branch_info i on t.branch_no=i.branch_no {0}
                              ";
            // These two fixed filters go in first, so strfilter is never empty.
            var strfilter = new System.Text.StringBuilder();
            strfilter.Append(@" AND t.trans_no = 'SS' AND  
                             t.approve_flag='1'");
            // startDate and endDate are bound as DateTime values by GetParams, which fills in
            // defaults when a value is non-blank but does not parse to a date.
            if (conditions.ContainsKey("startDate") && !string.IsNullOrEmpty(conditions["startDate"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND t.work_date >= @startDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND t.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND t.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("cust") && !string.IsNullOrEmpty(conditions["cust"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND t.supcust_no LIKE @cust");
            }
            // sheet_no is a filter that only this report has; the item report does not read it.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND t.sheet_no LIKE @sheet_no");
            }
            // A non-numeric orderStatus throws in ToObject<int>, and a negative value skips the
            // status filter.
            if (conditions.ContainsKey("orderStatus") && !string.IsNullOrEmpty(conditions["orderStatus"].ToObject<string>().Trim()) && conditions["orderStatus"].ToObject<int>() >= 0)
            {
                strfilter.Append(" AND t.order_status like @orderStatus");
            }
            // Branch scope follows the same rules as the item report; operator 1001 is
            // unrestricted.
            var strBrh = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Any operator other than 1001 falls into exactly one of the three branch-scope cases
            // below, chosen by the login branch and isAreaLogin.
            if (currentOperId != "1001")
            {
                // A login at a specific branch is scoped to strBrh by the first four characters of
                // the sheet's branch_no.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strBrh))
                    {
                        // A header branch sees sheets from every branch whose branch_header equals
                        // strBrh, plus strBrh itself when its trade_type is 1.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // strBrh is spliced in as raw SQL text, not as a parameter.
                            strfilter.Append(" AND left(t.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBrh + " or (trade_type = '1' and branch_no =" + strBrh + ") )");
                        }
                        else
                        {
                            // A non-header branch sees only sheets whose branch_no starts with
                            // strBrh, for example a sheet from branch 000101 when strBrh is 0001.
                            strfilter.Append(" AND left(t.branch_no,4)=" + strBrh);
                        }
                    }
                    else
                    {
                        // With no granted branches, this forces an empty result.
                        strfilter.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // An area login at 0000 is limited to the branch list in strBrh, so strBrh
                    // must be a comma-separated list of quoted values.
                    if (!string.IsNullOrEmpty(strBrh))
                    {
                        strfilter.Append(" AND left(t.branch_no,4) IN(" + strBrh + ")");
                        // Area logins exclude branches with trade_type 1 even when those branches
                        // are granted.
                        strfilter.Append(" AND left(t.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strfilter.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Here strBrh is only tested for being non-blank. Its content is not used in
                    // the filter.
                    if (!string.IsNullOrEmpty(strBrh))
                    {
                        // Headquarters logins are limited to branches under header 0000 that are
                        // not trade_type 1.
                        strfilter.Append(" AND left(t.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strfilter.Append(" AND 1=2");
                    }
                }
            }
            // The fixed filters keep strfilter non-empty, so the empty-string branch is never
            // taken and the leading 1=1 lets every filter start with AND.
            string strWhere = strfilter.Length > 0 ? string.Format(" WHERE 1=1 {0}", strfilter.ToString()) : "";
            // Only {0} is substituted. Any other brace in the SQL text would make string.Format
            // throw.
            string strSql = string.Format(sqlString, strWhere);
            return strSql;

        }
        protected override string GetDefaultSort()
        {
            // Rows sort by branch when no other order is given.
            return "t.branch_no";
        }

        /// <summary>
        /// The parameter names here must match the @ names in GetSqlString. A name used in the SQL
        /// but not added here makes the query fail.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("startDate") && !string.IsNullOrEmpty(conditions["startDate"].ToObject<string>().Trim()))
            {
                DateTime? nullable = conditions["startDate"].ToObject<DateTime?>();
                // A startDate that is non-blank but parses to null falls back to 1900-01-01, which
                // in effect removes the lower bound.
                DateTime datetime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (nullable.HasValue)
                {
                    datetime = nullable.Value;
                }
                list.Add(new SqlParameter("@startDate", datetime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? nullable2 = conditions["endDate"].ToObject<DateTime?>
                ();
                // If endDate parses to null, the 9999-01-01 fallback removes the upper bound.
                DateTime datetime2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nullable2.HasValue)
                {
                    DateTime time = nullable2.Value;
                    DateTime time2 = time.AddHours(23.0);
                    // The end date is always stretched to 23:59:59 on its own date plus the added
                    // hours, for example 2020-03-05 becomes 2020-03-05 23:59:59.
                    datetime2 = time2.AddMinutes(59.0).AddSeconds(59.0);
                }
                list.Add(new SqlParameter("@endDate", datetime2));
            }
            if (conditions.ContainsKey("cust") && !string.IsNullOrEmpty(conditions["cust"].ToObject<string>().Trim()))
            {
                // cust, branch_no and sheet_no are matched as prefixes, for example cust C01
                // becomes C01% and matches C0123.
                list.Add(new SqlParameter("@cust", conditions["cust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The sheet number is matched as a prefix.
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            // This test does not check for a non-negative number. A value of -1 still adds
            // @orderStatus as -1%, even though the SQL leaves out the status filter for it.
            if (conditions.ContainsKey("orderStatus") && !string.IsNullOrEmpty(conditions["orderStatus"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@orderStatus", conditions["orderStatus"].ToObject<string>().Trim() + "%"));
            }
            // An empty list is returned when no optional condition is present. The fixed trans_no
            // and approve_flag filters need no parameters.
            return list;

        }
    }
}
