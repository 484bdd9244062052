/*
 * Builds the query for the monthly sales-target report. It selects each row of t_da_sell_aim with
 * flag 0, joins in the branch name, and adds that month's sales summed from t_da_jxc_month as
 * month_sell2. GetSqlString and GetParams apply the same test to year_month, so the @year_month
 * placeholder is written only when its parameter is also added. The branch limit goes into the
 * text through the single {0} slot. GetDefaultSort and GetSumSqlString give the base report
 * service its sort column and an empty totals expression.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetMonthAppService : BaseReportAppService<RptTargetMonthDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder stb = new StringBuilder();
            stb.Append("SELECT a.*, branch_name, ");
            // The correlated subquery adds so_amt + pos_amt for the same branch and month. isnull
            // turns a month with no rows into 0.00 instead of NULL, so the DTO's percent can still
            // be worked out.
            stb.Append(" isnull((Select sum(so_amt + pos_amt ) from t_da_jxc_month where oper_date = a.year_month and branch_no = a.branch_no),0.00) as month_sell2 ");
            stb.Append(" FROM t_da_sell_aim a LEFT JOIN t_bd_branch_info b ON a.branch_no=b.branch_no ");
            // {0} is the only format slot in the statement. It is filled at the end with the built
            // conditions, or with an empty string when there are none.
            stb.Append(" WHERE flag=0 {0}");

            StringBuilder stbWhere = new StringBuilder();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                stbWhere.Append(" AND a.year_month = @year_month");
            }

            string strBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
           
            // Operator 1001 gets no branch limit. For a branch other than 0000, rows are limited
            // to the first four characters of branch_no equal to strBranch. Branch 0000 is limited
            // only under area login, where IN is used over the list. In both cases an empty grant
            // list becomes 1=2, which returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strBranch))
                    {
                        stbWhere.AppendFormat(" AND left(a.branch_no,4)={0}", strBranch);
                    }
                    else
                    {
                        stbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(strBranch))
                        {
                            stbWhere.AppendFormat(" AND left(a.branch_no,4) IN({0})", strBranch);
                        }
                        else
                        {
                            stbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            var strCondition = stbWhere.Length == 0 ? "" : stbWhere.ToString();
            var strSql = string.Format(stb.ToString(), strCondition);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return parameters;
        }
    }
}
