/*
 * Builds the summary of amounts still outstanding, one row per branch, with should, already and
 * unpaid amounts summed over the t_fm_internal_flow records whose balance is not settled.
 * GetSqlString builds the WHERE clause with the same optional filters and operator-dependent
 * branch permission as the detail report, then appends the GROUP BY. GetParams binds the date and
 * branch parameters under the same presence checks used when the SQL is built. The columns named
 * in GetSumSqlString and GetDefaultSort must stay in the select list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 报表应用服务类
    /// </summary>
    public class RptBranchFundsQueryAccountsReceivableSummaryAppService: BaseReportAppService<RptBranchFundsQueryAccountsReceivableSummaryDTO>
    {
        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前操作店铺</param>
        /// <param name="currentBranchTradeType">当前操作类型</param>
        /// <param name="isAreaLogin">是否区域登陆</param>
        /// <param name="currentAreaNo">当前区域编号</param>
        /// <returns>SQL字符串</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each output row aggregates one branch. no_pay_amt is the sum of the per-record
            // differences, so it equals should_amt minus already_amt for that branch.
            string sqlFormat = @" 
                        SELECT t_bd_branch_info.branch_no,   
                          t_bd_branch_info.branch_name,   
                          should_amt = sum(t_fm_internal_flow.should_amt),   
                          already_amt = sum(t_fm_internal_flow.already_amt),
                          no_pay_amt = sum(t_fm_internal_flow.should_amt - t_fm_internal_flow.already_amt )
                       FROM t_fm_internal_flow,   
                            t_bd_branch_info  
	                   {0}";

            StringBuilder sb = new StringBuilder();
            // These two clauses are always present. The first pairs flow records with branch info,
            // and the second drops records already fully settled before grouping.
            sb.Append(" AND t_fm_internal_flow.supcust_no = t_bd_branch_info.branch_no");
            sb.Append(" AND t_fm_internal_flow.should_amt<>t_fm_internal_flow.already_amt");

            // The date and branch clauses appear only for non-empty trimmed values. The parameters
            // in GetParams are added under the identical condition, so a clause never references a
            // missing parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                sb.Append(" AND t_fm_internal_flow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                sb.Append(" AND t_fm_internal_flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_fm_internal_flow.supcust_no like @branch_no");
            }

            // The grant string is fetched before the checks below but is used only for operators
            // other than "1001".
            string grantBranchStr = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                // For a login branch other than "0000", an empty grant string produces 1=2 and an
                // empty result. Otherwise a header branch matches branches under it (or itself
                // with trade_type '1'), and a plain branch matches its own four-character prefix.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // The grant string is spliced into the SQL text as given, so it must
                            // already be a valid SQL value.
                            sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranchStr);
                        }
                        else
                        {
                            sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4)={0}", grantBranchStr);
                        }
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }

                }

                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN({0})", grantBranchStr);
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        sb.Append(" AND left(t_fm_internal_flow.supcust_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }

            }
            // The GROUP BY goes into the same builder after every filter, so it ends up at the
            // tail of the WHERE text. Any filter added later must go before this line.
            sb.Append("  	GROUP BY t_bd_branch_info.branch_no,t_bd_branch_info.branch_name");
            // The builder always holds text here, so the result always starts with WHERE 1=1 and
            // each clause can start with AND.
            string condition = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(sqlFormat, condition);

            return sql;
        }

        /// <summary>
        /// 获取合计sql语句
        /// </summary>
        /// <returns>合计SQL字符串</returns>
        protected override string GetSumSqlString()
        {
            // The summed names must equal the aliases given to the aggregates in the main query.
            return @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,
                     SUM(no_pay_amt) AS no_pay_amt";
        }

        /// <summary>
        /// 获取默认排序属性
        /// </summary>
        /// <returns>默认排序属性</returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 获取参数列表
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="time">系统时间</param>
        /// <returns>参数列表</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ptList = new List<SqlParameter>();

            // A date token that converts to null falls back to an early bound rather than dropping
            // the parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTime = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue) {
                    beginDateTime = beginDate.Value;
                }
                ptList.Add(new SqlParameter("@beginDate", beginDateTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTime = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a system time is given, that time
                    // becomes the upper bound. A past date D becomes D 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        DateTime tmpEndDate = endDate.Value;
                        endDateTime = tmpEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    
                }
                ptList.Add(new SqlParameter("@endDate", endDateTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the branch code into a prefix pattern for the LIKE
                // clause.
                ptList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return ptList;
        }

    }
}
