/*
 * Builds the SQL and parameters for a per-item summary of approved sheet detail rows with trans_no
 * 'SS'. The summary totals real and ordered quantity, their difference and the amount.
 * GetSqlString and GetParams test the same condition keys with the same non-blank check, so each
 * @name in the WHERE text has a matching parameter, and the two methods must change together.
 * Branch visibility is appended as literal SQL built from GetGrantBranch. Which clause is used
 * depends on the operator id, the current branch and the area login flag.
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

    public class RptWsmOrderItemAppService : BasePhoneReportAppService<RptWsmOrderItemDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the WHERE clause built below. Grouping by item number and name gives
            // one row per item, and unreal_qty sums real_qty minus order_qty: for example, real 8
            // against ordered 10 gives -2.
            var sqlString = @" 
                 select a.item_no,a.item_name,
                 SUM(d.real_qty)as real_qty,
                 SUM(d.order_qty)as order_qty,
                 SUM(d.real_qty-d.order_qty)as unreal_qty,
                 SUM(d.real_qty*d.valid_price) as sheet_amt
                  from t_wm_sheet_detail d with(nolock)
                  inner join t_wm_sheet_master m on d.sheet_no=m.sheet_no
                  inner join t_bd_item_info a on d.item_no=a.item_no 
                    {0}
                  group by a.item_no,a.item_name ";
            var strfilter = new System.Text.StringBuilder();
            // These two filters are always appended, so strfilter is never empty when the WHERE
            // clause is assembled.
            strfilter.Append(" AND m.trans_no = 'SS'");
            strfilter.Append(" AND m.approve_flag='1'");
            // A blank or whitespace-only value counts as absent. The same test in GetParams
            // decides whether @startDate exists.
            if (conditions.ContainsKey("startDate") && !string.IsNullOrEmpty(conditions["startDate"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND m.work_date >= @startDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND m.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no, cust, orderStatus and search use LIKE, and GetParams appends %, so
                // each acts as a prefix match: '01' matches '0101'.
                strfilter.Append(" AND m.branch_no like @branch_no");

            }
            if (conditions.ContainsKey("cust") && !string.IsNullOrEmpty(conditions["cust"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND m.supcust_no like @cust");
            }

            // The clause is added only when orderStatus converts to a non-negative int, so a value
            // such as -1 drops the status filter. GetParams still adds @orderStatus for that
            // value, and the query leaves it unreferenced.
            if (conditions.ContainsKey("orderStatus") && !string.IsNullOrEmpty(conditions["orderStatus"].ToObject<string>().Trim()) && conditions["orderStatus"].ToObject<int>() >= 0)
            {
                strfilter.Append(" AND m.order_status like @orderStatus");
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // One search term is matched as a prefix against item number, item_subno, item
                // name and item_rem.
                strfilter.Append(" AND (( d.item_no LIKE @search ) or a.item_subno LIKE @search or a.item_name LIKE @search or a.item_rem LIKE @search )  ");
            }

            // The grant string is concatenated straight into the clauses below rather than passed
            // as a parameter, so its form decides how the IN lists read.
            var strBrh = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator '1001' gets no branch restriction. Every other operator is limited
            // according to the login branch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strBrh))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A branch header sees sheets whose first four branch characters match
                            // a branch listed under that header, or the grant branch itself when
                            // its trade_type is '1'.
                            strfilter.Append(" AND left(m.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBrh + " or (trade_type = '1' and branch_no =" + strBrh + ") )");
                        }
                        else
                        {
                            // Any other branch sees only sheets whose first four branch characters
                            // equal the grant value.
                            strfilter.Append(" AND left(m.branch_no,4)=" + strBrh);
                        }
                    }
                    else
                    {
                        // An empty grant adds 1=2, so the query returns no rows instead of every
                        // row.
                        strfilter.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(strBrh))
                    {
                        strfilter.Append(" AND left(m.branch_no,4) IN(" + strBrh + ")");
                        strfilter.Append(" AND left(m.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strfilter.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(strBrh))
                    {
                        strfilter.Append(" AND left(m.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strfilter.Append(" AND 1=2");
                    }
                }
            }
            // Because two filters are always present, this always yields ' WHERE 1=1 AND ...'. The
            // 1=1 lets every filter start with AND.
            string strWhere = strfilter.Length > 0 ? string.Format(" WHERE 1=1 {0}", strfilter.ToString()) : "";
            string strSql = string.Format(sqlString, strWhere);
            return strSql;
        }
        protected override string GetDefaultSort()
        {
            // Item number appears in the GROUP BY, so it is a valid ordering column for the
            // grouped result.
            return "a.item_no";
        }

        /// <summary>
        /// Adds one parameter for each condition that GetSqlString turned into a clause, using the
        /// same key and non-blank checks.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("startDate") && !string.IsNullOrEmpty(conditions["startDate"].ToObject<string>().Trim()))
            {
                DateTime? nullable = conditions["startDate"].ToObject<DateTime?>();
                // A start date that converts to null falls back to a fixed early value, so the
                // parameter still carries a date.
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
                // A null end date falls back to a fixed far-future value, which leaves the upper
                // bound open.
                DateTime datetime2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nullable2.HasValue)
                {
                    DateTime time = nullable2.Value;
                    // Adding 23 h, 59 min and 59 s to a midnight end date moves the bound to the
                    // last second of that day, so sheets worked during that day still pass <=.
                    DateTime time2 = time.AddHours(23.0);
                    datetime2 = time2.AddMinutes(59.0).AddSeconds(59.0);
                }
                list.Add(new SqlParameter("@endDate", datetime2));
            }
            if (conditions.ContainsKey("cust") && !string.IsNullOrEmpty(conditions["cust"].ToObject<string>().Trim()))
            {
                // The value is trimmed and suffixed with %, which turns the matching LIKE clause
                // into a prefix match.
                list.Add(new SqlParameter("@cust", conditions["cust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("orderStatus") && !string.IsNullOrEmpty(conditions["orderStatus"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@orderStatus", conditions["orderStatus"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@search", conditions["search"].ToObject<string>().Trim() + "%"));
            }
            return list;

        }
    }
}
