/*
 * Builds a per-supplier report of open payable balances plus a separate open 'PB' balance.
 * GetSqlString collects caller filters, branch visibility and supplier visibility into one
 * condition string, which the template inserts into both of its subqueries. GetParams declares a
 * parameter under exactly the same test as each filter that names one. Operator "1001" skips both
 * visibility steps, and rows are ordered by supplier code unless the caller asks otherwise.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 供应商应付余额查询
    /// </summary>
    public class RptSupplierFundsQueryAccountsPayableSummaryMAppservice : BasePhoneReportAppService<RptSupplierFundsQueryAccountsPayableSummaryMDTO>
    {
        /// <summary>
        /// Returns each supplier's open payable balance for the listed transaction types, plus a
        /// separate open balance of 'PB' entries joined on supplier code; pb_sheet_amt is 0 when
        /// there is none.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The placeholder appears twice, so every filter applies to both the main balance and
            // the 'PB' balance; filters may only reference t_fm_recpay_flow and t_bd_supcust_info,
            // which both parts join.
            string tpl = @"
                            SELECT supcust_no, sup_name, no_pay_amt
                            	, isnull(pb_sheet_amt, 0) AS pb_sheet_amt
                            	
                            FROM (
                            	SELECT t_bd_supcust_info.supcust_no, 
                            	t_bd_supcust_info.sup_name, 
                            	SUM(t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt - isnull(t_fm_recpay_flow.already_amt2, 0)) AS no_pay_amt
                            		
                            	FROM t_fm_recpay_flow
                            		LEFT JOIN t_bd_supcust_info ON t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no
                            	WHERE (1 = 1
                            		AND t_bd_supcust_info.supcust_flag = 'S'
                            		AND t_fm_recpay_flow.trans_no IN (
                            			'PI', 
                            			'RO', 
                            			'FG', 
                            			'DX', 
                            			'LY', 
                            			'KB'
                            		)
                            		AND isnull(t_fm_recpay_flow.should_amt, 0) <> t_fm_recpay_flow.already_amt + isnull(t_fm_recpay_flow.already_amt2, 0)
                                     {0})
                            	GROUP BY t_bd_supcust_info.supcust_no, t_bd_supcust_info.sup_name
                            ) a
                            	LEFT JOIN (
                            		SELECT t_fm_recpay_flow.supcust_no AS pb_supcust_no
                            			, SUM(should_amt - already_amt - isnull(already_amt2, 0)) AS pb_sheet_amt
                            		FROM t_fm_recpay_flow
                                        LEFT JOIN t_bd_supcust_info ON t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no
                            		WHERE trans_no = 'PB'
                            			AND should_amt <> already_amt + isnull(already_amt2, 0) 
                                    {0}
                            		GROUP BY t_fm_recpay_flow.supcust_no
                            	) b
                            	ON a.supcust_no = b.pb_supcust_no
                            ";
            StringBuilder sbCondition = new StringBuilder();

            // Dates filter on oper_date here, not work_date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // This also applies to the 'PB' balance, so that balance covers only entries in
                // the same date range.
                sbCondition.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
            }
            // isnull keeps rows with no branch number comparable; they match only an empty prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND isnull(t_fm_recpay_flow.branch_no,'') like @branch_no");
            // Compared on the flow table's supplier code with no wildcard, so this is an exact
            // match in both parts.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND t_fm_recpay_flow.supcust_no =  @sup_no");

            // Branch visibility applies to branch_no; the same text is inserted into both parts of
            // the query.
            string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // An operator at a branch other than "0000" is limited to its head branch's group
                // or to its own four-character branch prefix.
                if (currentBranchNo != "0000")
                {
                    // An empty grant string yields an always-false condition, so the report is
                    // empty rather than unrestricted.
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // branchNoStr is concatenated into the SQL text, so it must already be
                            // a quoted literal. The subquery lists the branches headed by it, plus
                            // the branch itself when its trade type is '1'.
                            sbCondition.Append(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoStr + " or (trade_type = '1' and branch_no =" + branchNoStr + ") )");
                        }
                        else
                        {
                            // Only flows whose first four branch-number characters equal the grant
                            // value match.
                            sbCondition.Append(" AND left(t_fm_recpay_flow.branch_no,4)=" + branchNoStr);
                        }
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //省公司管理员 
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        // A regional login at "0000" sees its granted prefixes, and the next line
                        // removes those of trade type '1'.
                        sbCondition.Append(" AND left(t_fm_recpay_flow.branch_no,4) IN(" + branchNoStr + ")");
                        sbCondition.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        // Here the grant string only has to be non-empty; the condition keeps
                        // prefixes directly under "0000" that are not trade type '1'.
                        sbCondition.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }
                }
            }

            // 供应商权限
            if (currentOperId != "1001")
            {
                // Supplier visibility follows the current branch's own record, and the returned
                // object is used without a null check.
                BranchService biz = new BranchService();
                var branchInfo = biz.GetBranchInfo(currentBranchNo);

                // A type '1' branch, or one with a head branch other than "0000", sees suppliers
                // granted to its group; any other branch sees only suppliers granted to "0000".
                if (branchInfo.trade_type == "1" || branchInfo.branch_header != "0000")
                {
                    // For a branch headed by "0100" that is not type '1', the group is "0100":
                    // suppliers granted to any branch headed by "0100", or to "0100" itself only
                    // if that branch is type '1'.
                    string branch_no = branchInfo.trade_type == "1" ? branchInfo.branch_no : branchInfo.branch_header;

                    // The branch number is placed inside quotes in the SQL text rather than passed
                    // as a parameter.
                    sbCondition.AppendFormat(@" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", branch_no);
                }
                else
                {
                    sbCondition.AppendFormat(@" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }

            // Formats both placeholders with the same condition text.
            string sql = string.Format(tpl, sbCondition);

            return sql;
        }

        /// <summary>
        /// Builds the four parameters: dates are sent as DateTime values, and the branch and
        /// supplier values as strings with no declared size.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null falls back to 1900-01-01.
                DateTime? dtBeginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginTime.HasValue)
                    beginDate = dtBeginTime.Value;
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A bare end date is widened to 23:59:59 of that day.
                DateTime? dtEndTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // A time of day is kept as given, so 2020-03-05 14:30 stays 14:30, while a bare
                // 2020-03-05 becomes 2020-03-05 23:59:59. A null conversion leaves 9999-01-01, and
                // unlike the sales-stock report, a future end date is not clamped to now.
                if (dtEndTime.HasValue)
                    endDate = dtEndTime.Value.TimeOfDay == TimeSpan.Zero ? dtEndTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59) : dtEndTime.Value;
                paramList.Add(new SqlParameter("@endDate", endDate));
            }
            // The trailing wildcard makes this a prefix match for the LIKE in GetSqlString, so
            // "01" matches every branch number starting with "01".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            // Sent without a wildcard to match the equality in GetSqlString.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            return paramList;
        }

        protected override string GetDefaultSort()
        {
            // Default ordering when the caller gives none.
            return "supcust_no";
        }

    }
}
