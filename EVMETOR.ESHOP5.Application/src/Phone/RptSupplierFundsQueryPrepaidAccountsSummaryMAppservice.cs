/*
 * Sums, per supplier, the paid amount and the discount amount of approved settlement sheets other
 * than trans_no 'DP'. GetSqlString puts the table joins, caller filters, branch and supplier
 * visibility and the GROUP BY into one condition string. It prefixes that string with WHERE 1=1
 * and fills the template's single placeholder with it. GetParams declares each parameter under the
 * same test as the filter that names it, and operator "1001" skips both visibility steps.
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
    /// 供应商预付款汇总列表查询
    /// </summary>
    public class RptSupplierFundsQueryPrepaidAccountsSummaryMAppservice : BasePhoneReportAppService<RptSupplierFundsQueryPrepaidAccountsSummaryMDTO>
    {
        /// <summary>
        /// Sums paid and discount amounts per supplier over approved settlement sheets, excluding
        /// trans_no 'DP', with branch and supplier visibility applied.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The tables are joined in the WHERE clause, so the join conditions appended below
            // must stay or the result becomes a cross product.
            string tpl = @"
                            SELECT t_fm_recpay_gx_master.sup_no, ---编码
                                t_bd_supcust_info.sup_name,	 --名称
                                sum(t_fm_recpay_detail.sheet_amt_native) as   sheet_amt_native,--实付金额
                                sum(t_fm_recpay_detail.other_amt) as   other_amt--优惠金额
                           FROM t_bd_supcust_info,
                                t_fm_recpay_gx_master,
                                t_fm_recpay_detail  
                          {0}";
            // Join conditions, then filters, then visibility, then the GROUP BY are appended here,
            // in that order.
            StringBuilder sbCondition = new StringBuilder();
            // These join and status conditions are always appended, so the WHERE clause below is
            // never empty.
            sbCondition.Append(" AND t_fm_recpay_gx_master.sup_no = t_bd_supcust_info.supcust_no");
            // Keeps only supplier records flagged 'S', as the payable report does.
            sbCondition.Append(" AND t_bd_supcust_info.supcust_flag = 'S'");
            sbCondition.Append(" AND t_fm_recpay_gx_master.trans_no<>'DP'");
            // Each detail row of a sheet adds its amounts to the supplier's sums; a sheet with no
            // detail rows drops out.
            sbCondition.Append(" AND t_fm_recpay_gx_master.sheet_no = t_fm_recpay_detail.sheet_no");
            // Only approved sheets count; since approve_flag is fixed at 1, grouping on it later
            // adds no extra rows.
            sbCondition.Append(" AND t_fm_recpay_gx_master.approve_flag=1");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates filter on the sheet's work_date, not on oper_date as in the payable
                // report.
                sbCondition.Append(" AND t_fm_recpay_gx_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_fm_recpay_gx_master.work_date <= @endDate ");
            }
            // The caller's branch filter uses branch_no, while the visibility rules below test
            // branch_flag, so a sheet must pass both.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND t_fm_recpay_gx_master.branch_no like @branch_no");
            // Exact match on the sheet's supplier code.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND t_fm_recpay_gx_master.sup_no = @sup_no");

            // Branch visibility works as in the other reports, but tests branch_flag rather than
            // branch_no here.
            string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // An operator at a branch other than "0000" is limited to its head branch's group
                // or to its own four-character prefix of branch_flag.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // branchNoStr is concatenated into the SQL text, so it must already be
                            // a valid literal.
                            sbCondition.Append(" AND left(t_fm_recpay_gx_master.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoStr + " or (trade_type = '1' and branch_no =" + branchNoStr + ") )");
                        }
                        else
                        {
                            sbCondition.Append(" AND left(t_fm_recpay_gx_master.branch_flag,4)=" + branchNoStr);
                        }
                    }
                    else
                    {
                        // With no granted branches the condition is always false and the report is
                        // empty.
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //省公司管理员 
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        // A regional login at "0000" sees its granted prefixes, minus those of
                        // trade type '1'.
                        sbCondition.Append(" AND left(t_fm_recpay_gx_master.branch_flag,4) IN(" + branchNoStr + ")");
                        sbCondition.Append(" AND left(t_fm_recpay_gx_master.branch_flag,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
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
                        // Here only non-emptiness of the grant string is checked; the kept
                        // prefixes are those directly under "0000" that are not trade type '1'.
                        sbCondition.Append(" AND left(t_fm_recpay_gx_master.branch_flag,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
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
                // A new BranchService is created on each call to read the current branch's record.
                BranchService biz = new BranchService();
                // Assumes the current branch exists; the returned object is used without a null
                // check.
                var branchInfo = biz.GetBranchInfo(currentBranchNo);

                // A type '1' branch, or one whose head branch is not "0000", sees suppliers
                // granted to its group; any other branch sees only suppliers granted to "0000".
                if (branchInfo.trade_type == "1" || branchInfo.branch_header != "0000")
                {
                    // A type '1' branch groups by its own number, any other by its head branch.
                    string branch_no = branchInfo.trade_type == "1" ? branchInfo.branch_no : branchInfo.branch_header;

                    // The group is the set of branches headed by branch_no, plus branch_no itself
                    // only when its trade type is '1'; the value is quoted into the SQL text.
                    sbCondition.AppendFormat(@" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", branch_no);
                }
                else
                {
                    sbCondition.AppendFormat(@" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }

            // The GROUP BY is appended after all conditions, so any further filter must be added
            // before this step.
            sbCondition.Append(@" group by	t_fm_recpay_gx_master.sup_no,     
			                         t_fm_recpay_gx_master.approve_flag, 
			                        t_bd_supcust_info.sup_name");

            // The condition text already begins with " AND", hence the leading 1=1.
            string whereText = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";

            // Both the WHERE clause and the GROUP BY reach the template through its one
            // placeholder.
            string sql = string.Format(tpl, whereText);

            return sql;
        }

        /// <summary>
        /// Builds the four parameters under the same tests as the filters: dates go as DateTime
        /// values, and the branch and supplier values as unsized strings.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates follow the same rules as the wholesale report: begin as given, end widened
                // by 23:59:59.
                DateTime? dtBeginTime = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when the begin token converts to null.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginTime.HasValue)
                    beginDate = dtBeginTime.Value;
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEndTime = conditions["endDate"].ToObject<DateTime?>();
                // Used only when the end token converts to null; a future end date is kept, not
                // clamped to now.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEndTime.HasValue)
                    endDate = dtEndTime.Value.TimeOfDay == TimeSpan.Zero ? dtEndTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59) : dtEndTime.Value;
                paramList.Add(new SqlParameter("@endDate", endDate));
            }
            // The trailing wildcard gives a prefix match, so "01" matches every branch number
            // starting with "01".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            // Sent with no wildcard, to match the equality filter.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            return paramList;
        }

        /// <summary>
        /// Default ordering when the caller gives none.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sup_no";
        }
    }
}
