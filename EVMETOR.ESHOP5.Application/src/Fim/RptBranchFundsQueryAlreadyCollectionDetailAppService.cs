/*
 * Lists approved t_fm_recpay_master sheets with trans_no 'zp', one row per sheet, joined to the
 * branch recorded in supcust_no. GetSqlString filters on work_date and a branch-code prefix, and
 * applies the same operator- and branch-dependent permission filter as the receivable reports.
 * GetParams binds the date and branch values under the same presence tests. GetSumSqlString totals
 * sheet_amt, and GetDefaultSort orders the rows by branch_no.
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
    public class RptBranchFundsQueryAlreadyCollectionDetailAppService : BaseReportAppService<RptBranchFundsQueryAlreadyCollectionDetailDTO>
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
            // supcust_no is returned as branch_no, so the default sort and the DTO can use that
            // name. confirm_man is turned into an operator name by dbo.fn_get_oper_name.
            string sqlFormat = @" 
                         select  a.sheet_no ,
                                 branch_no = a.supcust_no ,
                                 b.branch_name ,
                                 a.work_date ,
                                 confirm_man = dbo.fn_get_oper_name(a.confirm_man) ,
                                 a.sheet_amt ,
                                 a.pay_way
                         from    t_fm_recpay_master a ,
                                 t_bd_branch_info b
                         {0}";

            StringBuilder sb = new StringBuilder();
            // Only rows with trans_no 'zp' and approve_flag '1' are listed. The third clause joins
            // each sheet to its branch.
            sb.Append(" AND a.trans_no = 'zp'");
            sb.Append(" AND a.approve_flag = '1'");
            sb.Append(" AND a.supcust_no = b.branch_no");

            // The date filters apply to work_date, not oper_date. Each is added only when the
            // trimmed value is non-empty, which matches the test GetParams uses before adding
            // @beginDate and @endDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                sb.Append(" AND a.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                sb.Append(" AND a.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.supcust_no like @branch_no");
            }

            // Operator "1001" skips the permission block below, so it sees every branch.
            string grantBranchStr = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                // For a login branch other than "0000", an empty grant string gives 1=2 and no
                // rows. A header branch sees the branches under it, and any other branch sees
                // sheets whose supcust_no starts with the grant string's value.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // The grant string is placed into the SQL as literal text, so its
                            // quoting comes from GetGrantBranch.
                            sb.AppendFormat(" AND left(a.supcust_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranchStr);
                        }
                        else
                        {
                            sb.AppendFormat(" AND left(a.supcust_no,4)={0}", grantBranchStr);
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
                        sb.AppendFormat(" AND left(a.supcust_no,4) IN({0})", grantBranchStr);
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
                        sb.Append(" AND left(a.supcust_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }

            }

            // The fixed clauses keep the builder non-empty, so WHERE 1=1 is always emitted ahead
            // of the AND clauses.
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
            // The only aggregated column is sheet_amt, which the main query selects under that
            // name.
            return @"SUM(sheet_amt) AS sheet_amt";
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

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback applies only when the begin-date token converts to null.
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
                    // An end date of today or later uses the passed-in time when there is one.
                    // Otherwise the bound is 23:59:59 on the chosen day, so sheets approved late
                    // that day still match.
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
                // The code is trimmed and given a trailing "%". For example, " 02 " becomes "02%"
                // for the LIKE on supcust_no.
                ptList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return ptList;
        }

    }
}
