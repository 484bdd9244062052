/*
 * Builds the SQL and parameters for a supplier prepayment summary report with one row per
 * supplier. GetSqlString reads the same two sources as the per-sheet detail query,
 * t_fm_recpay_gx_master and t_fm_recpay_master joined to t_pm_sheet_master through voucher_no.
 * Here, though, it selects each detail line ungrouped, combines the halves with UNION ALL, and
 * wraps them in an outer query that sums per supplier. GetParams fills the named placeholders, and
 * both methods test each condition key identically, so they must change together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 厂家预付款汇总--应用服务
    /// </summary>
    public class RptSupplierFundsQueryPrepaidAccountsSummaryAppService : BaseReportAppService<RptSupplierFundsQueryPrepaidAccountsSummaryDTO>
    {
        /// <summary>
        /// 根据查询条件获取SQL串
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId">当前操作人</param>
        /// <param name="currentBranchNo">当前操作机构</param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin">是否总部登录</param>
        /// <param name="currentAreaNo">当前操作员总部编码</param>
        /// <returns>查询SQL串</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // First half: one row per detail line, with no grouping. approve_flag is selected only
            // so the outer query can group on it.
            string sqlTemplate = @" 
              SELECT t_fm_recpay_gx_master.sup_no, ---编码
                                t_bd_supcust_info.sup_name,		 --名称
                                t_fm_recpay_detail.sheet_amt_native as   sheet_amt_native,--实付金额
                                t_fm_recpay_detail.other_amt as   other_amt,--优惠金额
                                t_fm_recpay_gx_master.approve_flag as approve_flag
                           FROM t_bd_supcust_info,
                                t_fm_recpay_gx_master,
                                t_fm_recpay_detail  
                          {0}";

            // Second half, aliased column for column like the first because UNION ALL pairs
            // columns by position. Its branch comes from t_pm_sheet_master through the detail
            // voucher_no. A null other_amt becomes 0.
            string sqlTemplate2 = @" 
               SELECT t_fm_recpay_master.supcust_no as sup_no, ---编码
                                t_bd_supcust_info.sup_name,		 --名称
                                t_fm_recpay_detail.sheet_amt_native as   sheet_amt_native,--实付金额
                                isnull(t_fm_recpay_detail.other_amt,0) as   other_amt,--优惠金额
                                t_fm_recpay_master.approve_flag as approve_flag
                           FROM t_bd_supcust_info,
                                t_fm_recpay_master,   
                                t_fm_recpay_detail,
								  t_pm_sheet_master  
                          {0}";

            // Fixed joins and filters for the first half. Later clauses all begin with AND, which
            // relies on the WHERE 1=1 prefix added before formatting.
            StringBuilder sqlWhere = new StringBuilder();
            sqlWhere.Append(@" AND t_fm_recpay_gx_master.sup_no = t_bd_supcust_info.supcust_no");
            sqlWhere.Append(@" AND t_bd_supcust_info.supcust_flag = 'S'");
            sqlWhere.Append(@" AND t_fm_recpay_gx_master.trans_no<>'DP'");
            sqlWhere.Append(@" AND t_fm_recpay_gx_master.sheet_no = t_fm_recpay_detail.sheet_no");
            sqlWhere.Append(@" AND t_fm_recpay_gx_master.approve_flag=1");
			
			// Matching fixed filters for the second half, plus the voucher_no join. Every optional
			// filter below is added to both builders so the two halves stay under the same rules.
			StringBuilder sqlWhere2 = new StringBuilder();
            sqlWhere2.Append(@" AND t_fm_recpay_master.supcust_no = t_bd_supcust_info.supcust_no 
						   AND t_fm_recpay_master.trans_no<>'DP' 
						   AND t_fm_recpay_master.sheet_no = t_fm_recpay_detail.sheet_no 
						   AND t_pm_sheet_master.sheet_no = t_fm_recpay_detail.voucher_no 
						   AND t_bd_supcust_info.supcust_flag = 'S' 
                           AND t_fm_recpay_master.approve_flag=1 ");

            // A blank value adds no filter. GetParams uses the same test to decide whether to add
            // @beginDate, so a change to one must be copied to the other.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_fm_recpay_gx_master.work_date >= @beginDate ");
                sqlWhere2.Append(" AND t_fm_recpay_master.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_fm_recpay_gx_master.work_date <= @endDate ");
                sqlWhere2.Append(" AND t_fm_recpay_master.work_date <= @endDate ");
            }

            // A prefix match, because GetParams appends % to the branch value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_fm_recpay_gx_master.branch_no like @branch_no");
                sqlWhere2.Append(" AND t_pm_sheet_master.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_fm_recpay_gx_master.sup_no = @sup_no");
                sqlWhere2.Append(" AND t_fm_recpay_master.supcust_no = @sup_no");
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
                sqlWhere2.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
            }
            // No branch scoping for operator "1001". For other operators, the first four
            // characters of branch_flag are filtered by one of three cases based on
            // currentBranchNo and isAreaLogin. An empty grant list appends AND 1=2, so the half
            // yields no rows.
            string branchListString = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchListString))
                    {
                        // A header branch matches branches under the grant value or the grant
                        // branch itself with trade_type '1'. A non-header branch needs an exact
                        // match. The grant string goes into the SQL text unquoted.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlWhere.AppendFormat(@" AND left(t_fm_recpay_gx_master.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchListString);
                            sqlWhere2.AppendFormat(@" AND left(t_pm_sheet_master.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchListString);
                        }
                        else
                        {
                            sqlWhere.AppendFormat(@" AND left(t_fm_recpay_gx_master.branch_flag,4)={0}", branchListString);
                            sqlWhere2.AppendFormat(@" AND left(t_pm_sheet_master.branch_flag,4)={0}", branchListString);
                        }

                    }
                    else
                    {
                        sqlWhere.Append(@" AND 1=2");
                        sqlWhere2.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Branch "0000" with area login: the branch must be in the grant list placed
                    // inside IN(...).
                    if (!string.IsNullOrEmpty(branchListString))
                    {
                        sqlWhere.AppendFormat(@" AND left(t_fm_recpay_gx_master.branch_flag,4) IN({0})", branchListString);
                    }
                    else
                    {
                        sqlWhere.Append(@" AND 1=2");
                    }

                    if (!string.IsNullOrEmpty(branchListString))
                    {
                        sqlWhere2.AppendFormat(@" AND left(t_pm_sheet_master.branch_flag,4) IN({0})", branchListString);
                    }
                    else
                    {
                        sqlWhere2.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch "0000" without area login: a non-empty grant list only enables this
                    // filter. It drops branches whose header is not "0000" and whose trade_type is
                    // not '5'.
                    if (!string.IsNullOrEmpty(branchListString))
                    {
                        sqlWhere.Append(@" AND left(t_fm_recpay_gx_master.branch_flag,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                        sqlWhere2.Append(@" AND left(t_pm_sheet_master.branch_flag,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sqlWhere.Append(@" AND 1=2");
                        sqlWhere2.Append(@" AND 1=2");
                    }
                }
            }
            if (conditions.ContainsKey("IsSupVisible"))
            {
                conditions["IsSupVisible"].ToObject<bool>();
            }
            if (currentOperId != "1001")
            {
                // Supplier grant scope comes from the operator's branch record. trade_type "1"
                // uses its own branch_no as the root; otherwise its branch_header is used. A
                // non-"1" branch under header "0000" is limited to suppliers granted to "0000".
                var branchService = new BranchService();
                t_bd_branch_info model = branchService.GetBranchInfo(currentBranchNo);
                if (model.trade_type == "1" || model.branch_header != "0000")
                {
                    string branchNo = model.trade_type == "1" ? model.branch_no : model.branch_header;
                    // Single quotes are doubled so the value stays inside the quoted literal; null
                    // becomes an empty string.
                    string safeBranchNo = (branchNo ?? string.Empty).Replace("'", "''");
                    sqlWhere.AppendFormat(" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", safeBranchNo);
                    sqlWhere2.AppendFormat(" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", safeBranchNo);
                }
                else
                {

                    sqlWhere.AppendFormat(" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                    sqlWhere2.AppendFormat(" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }
            // The fixed joins keep both builders non-empty, so a WHERE clause is always produced.
            var sqlwhereStr = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
			var sqlwhere2Str = sqlWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere2.ToString()) : "";
            // UNION ALL keeps every detail line. Plain UNION would merge two lines of one supplier
            // with equal amounts, and the outer sum would count them once: two lines of 100 would
            // give 100 instead of 200.
            string sqlString = string.Format(sqlTemplate, sqlwhereStr)+" union all "+ string.Format(sqlTemplate2, sqlwhere2Str);

            // Sums detail amounts per supplier. approve_flag is a grouping key, but both fixed
            // filters hold it at 1, so each supplier and name pair yields one row.
            string sqlString2 = string.Format("select b.sup_no,b.sup_name,sum(b.sheet_amt_native) as sheet_amt_native,sum(b.other_amt) as  other_amt from ({0}) b group by b.sup_no,b.approve_flag,b.sup_name", sqlString);

            return sqlString2;
        }

        /// <summary>
        /// 根据查询条件获取求和字段
        /// </summary>
        /// <returns>求和字段</returns>
        protected override string GetSumSqlString()
        {
            // An aggregate list over the outer query's output aliases sheet_amt_native and
            // other_amt.
            return "SUM(sheet_amt_native) AS sheet_amt_native,SUM(other_amt) AS other_amt";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns>默认排序字段</returns>
        protected override string GetDefaultSort()
        {
            return "sup_no";
        }

        /// <summary>
        /// Supplies values for the placeholders in GetSqlString, added under the same key tests.
        /// Each value is used by both UNION ALL halves.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to no date, the fixed early lower bound applies.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);

                //开始日期
                if (beginDate.HasValue)
                {
                    beginDateTime = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDateTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A past end date D becomes D 23:59:59, so the full day is counted. Today or later
                // uses time when given, and otherwise also uses 23:59:59. No date leaves the
                // far-future default.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();

                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);

                //结束日期                
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDateTime));
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % makes the LIKE a prefix match on branch_no.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim()));
            }

            return sqlParams;
        }
    }
}
