/*
 * Builds the SQL and parameters for a phone report that totals demanded quantity and amount per
 * item across branches. GetSqlString unions two sources of approved orders, each grouped by branch
 * and item. Both halves are narrowed by the same optional date and branch conditions and by the
 * caller's branch permissions. The result is then regrouped by branch, where a purchase-unit
 * quantity is computed, and finally by item. GetParams reads the same condition keys with the same
 * presence test, so each @ placeholder in the SQL gets a matching parameter; changing one test
 * without the other breaks the query.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 反向汇总统计
    /// </summary>
    public class RequireGoodsSumAppService : BasePhoneReportAppService<RequireGoodsSumDTO>
    {
        /// <summary>
        /// The query nests three levels: the innermost UNION ALL yields rows per branch and item
        /// from each source, the middle level merges them per branch and item and joins item and
        /// branch data, and the outer level collapses branches into one row per item. Permission
        /// values are concatenated into the SQL text, while user conditions travel as parameters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
            // The outer select sums the per-branch rows, so an item ordered 10 at one branch and 5
            // at another returns real_qty 15 with both amounts added.
            sbSql.Append("SELECT  a.item_no , b.item_name ,b.unit_no , b.item_size ,b.item_subno ,d.item_clsname , b.item_clsno ,SUM(a.real_qty) AS real_qty ,SUM(a.real_amt) AS real_amt ,b.main_supcust as main_supcust ");
            // large_qty converts pieces into purchase units: with purchase_spec 12, 36 pieces give
            // 3, while a null or zero spec keeps the piece count so the division never divides by
            // zero.
            sbSql.Append("FROM(SELECT A.branch_no , D.branch_name ,A.item_no ,SUM(A.real_qty) AS real_qty ,SUM(A.real_amt) AS real_amt,\r\n                          ( CASE WHEN ISNULL(C.purchase_spec, 0) = 0 \r\n                                 THEN SUM(A.real_qty) \r\n                           ELSE SUM(A.real_qty) / ISNULL(C.purchase_spec, 0)\r\n                                 END ) AS large_qty ");
            // Amount is computed per detail line as quantity times valid_price before summing,
            // e.g. 4 at 2.5 plus 2 at 3 gives 16.
            sbSql.Append("FROM      ( SELECT    branch_no ,item_no ,SUM(b.real_qty) AS real_qty ,SUM( b.real_qty * b.valid_price) AS real_amt  FROM      t_pm_sheet_detail b ");
            sbSql.Append("INNER JOIN t_pm_sheet_master c ON b.sheet_no = c.sheet_no ");
            // The first source takes approved 'DY' sheets whose order_status is not '5'; the '3'
            // exclusion follows after the validity test.
            sbSql.Append("WHERE 1=1  AND c.trans_no = 'DY' AND c.order_status <>'5'  AND c.approve_flag = '1' ");
            // Style 121 renders yyyy-mm-dd, so valid_date is compared by calendar day and a sheet
            // valid until today is still counted.
            sbSql.Append("AND CONVERT(VARCHAR(10), c.valid_date, 121) >= CONVERT(VARCHAR(10), GETDATE(), 121) ");
            sbSql.Append("AND c.order_status <>'3' ");
            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty; GetParams uses the same test so placeholder and parameter appear
            // together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbSql.Append("AND c.work_date >=@beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSql.Append("AND  c.work_date <= @endDate  ");

            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Sending 'ALL' as branch_no makes the second test true and disables the branch
                // filter, though the parameter must still be supplied.
                sbSql.Append("AND (c.branch_no=@branch_no or @branch_no='ALL') ");

            }
            //权限
            string varGrantBrn = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every permission clause and sees all branches; any other
            // operator falls into one of the three branch cases below.
            if (currentOperId != "1001")
            {
                if (!currentBranchNo.Equals("0000"))
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        // A header branch sees every branch whose branch_header equals the grant
                        // value plus the trade_type '1' branch whose code equals it; a non-header
                        // branch sees only sheets whose first four code characters equal the grant
                        // value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbSql.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + varGrantBrn + " or (trade_type = '1' and branch_no =" + varGrantBrn + ") )");
                        }
                        else
                        {
                            sbSql.Append(" AND left(c.branch_no,4)=" + varGrantBrn);
                        }
                    }
                    else
                    {
                        // An empty grant appends an always-false clause, so this half returns no
                        // rows rather than all rows.
                        sbSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo.Equals("0000") && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        sbSql.Append(" AND left(c.branch_no,4) IN(" + varGrantBrn + ")");

                        sbSql.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo.Equals("0000"))
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        // For branch 0000 without area login the grant only has to be non-empty;
                        // rows are limited to branches whose header is 0000 and whose trade_type
                        // is not '1', and codes absent from branch info stay in.
                        sbSql.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }
                }
            }
            sbSql.Append("GROUP BY  branch_no ,item_no ");
            // UNION ALL keeps both rows when the two sources produce the same branch and item; the
            // middle level then adds them together.
            sbSql.Append("UNION ALL ");
            // The second source groups by d_branch_no, aliased to branch_no so both halves line up
            // column for column.
            sbSql.Append("SELECT d_branch_no AS branch_no ,item_no,SUM(b.real_qty) AS real_qty ,SUM( b.real_qty * b.valid_price) AS real_amt FROM      t_im_sheet_detail b ");
            sbSql.Append("INNER JOIN t_im_sheet_master c ON b.sheet_no = c.sheet_no ");
            // Only approved 'AP' sheets not in status '3' are taken; this source has no valid_date
            // or status '5' test.
            sbSql.Append("WHERE 1=1  AND c.trans_no = 'AP' AND c.approve_flag = '1' AND c.order_status <> '3' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbSql.Append("AND c.work_date >=@beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSql.Append("AND  c.work_date <= @endDate  ");

            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSql.Append("AND (c.d_branch_no=@branch_no or @branch_no='ALL') ");

            }
            //权限
            if (currentOperId != "1001")
            {
                // These cases mirror the first source's permission cases; varGrantBrn is reused,
                // so GetGrantBranch is called once per query.
                if (!currentBranchNo.Equals("0000"))
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // The permission filter tests d_branch_no (the receiving branch),
                            // the same branch the rows are grouped by.
                            sbSql.Append(" AND left(c.d_branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + varGrantBrn + " or (trade_type = '1' and branch_no =" + varGrantBrn + ") )");
                        }
                        else
                        {
                            sbSql.Append(" AND left(c.d_branch_no,4)=" + varGrantBrn);
                        }
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo.Equals("0000") && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        sbSql.Append(" AND left(c.d_branch_no,4) IN(" + varGrantBrn + ")");

                        sbSql.Append(" AND left(c.d_branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo.Equals("0000"))
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        sbSql.Append(" AND left(c.d_branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }
                }
            }

            // Item info supplies purchase_spec for large_qty and branch info supplies branch_name
            // at the middle level.
            sbSql.Append("GROUP BY  d_branch_no ,item_no) AS A     LEFT JOIN t_bd_item_info C ON A.item_no = C.item_no ");
            sbSql.Append("LEFT JOIN t_bd_branch_info D ON A.branch_no = D.branch_no ");
            sbSql.Append("GROUP BY  A.branch_no ,A.item_no , C.purchase_spec ,D.branch_name ) a ");
            sbSql.Append("LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no LEFT JOIN t_bd_item_cls d ON b.item_clsno = d.item_clsno ");
            // Branch-and-item rows whose total quantity is zero are dropped before the outer sum;
            // negative totals are kept.
            sbSql.Append("WHERE 1=1  AND a.real_qty<>0 ");
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // The same @query value is matched against code, sub-code and name, so a match on
                // any one keeps the item.
                sbSql.Append(" AND (b.item_no like @query or b.item_subno like @query or b.item_name like @query ) ");
            }
            // Grouping lists item columns but no branch column, so each item yields one row summed
            // over every branch.
            sbSql.Append("GROUP BY b.item_clsno ,d.item_clsname ,a.item_no ,b.purchase_spec,b.item_name ,b.item_subno ,b.unit_no ,b.item_size,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,main_supcust");

            return sbSql.ToString();

        }
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions)
        {
            // The current moment is captured once and becomes the end bound when the requested end
            // date is today or later.
            DateTime? dtNow = DateTime.Now;
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBegin = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback applies when the converted value is null, leaving the lower bound
                // effectively open.
                DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBegin.HasValue)
                {
                    begindate = dtBegin.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", begindate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime enddate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEnd.HasValue)
                {
                    // An end date of today or later is replaced by the current moment, so sheets
                    // dated later than now are excluded; an earlier date is pushed to the end of
                    // that day, e.g. a midnight value becomes 23:59:59 the same day.
                    if (DateTime.Compare(dtEnd.Value, DateTime.Now.Date) >= 0 && dtNow.HasValue)
                    {
                        enddate = dtNow.Value;
                    }
                    else
                    {
                        enddate = dtEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59); //时分秒设置为23:59:59
                    }
                }

                sqlParams.Add(new SqlParameter("@endDate", enddate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // Wrapping in % gives a contains match, e.g. 'tea' becomes '%tea%'.
                sqlParams.Add(new SqlParameter("@query", '%' + conditions["query"].ToObject<string>().Trim() + '%'));
            }
            return sqlParams;
        }

        /// <summary>
        /// Returning an empty string supplies no default sort expression for this report.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

    }
}
