/*
 * Builds the query for a yearly target report: each t_da_sell_aim row with flag=1, its branch
 * name, and a computed month_sell2 that totals so_amt plus pos_amt from t_da_jxc_month for the
 * same branch and year. GetSqlString adds the optional year filter and the operator's branch
 * restriction. GetParams adds @year_month under exactly the same test, so the placeholder and its
 * value appear together or not at all.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月目标年销售报表
    /// </summary>
    public class RptTargetYearAppService : BaseReportAppService<RptTargetMonthDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("SELECT a.*, branch_name, ");
            // Style 112 renders oper_date as yyyymmdd and characters 1 to 4 keep only the year, so
            // a month row matches only when a.year_month holds that four-character year; when no
            // row matches, isnull turns the empty sum into 0.00.
            sbSQL.Append(" isnull((Select sum(so_amt + pos_amt ) from t_da_jxc_month where substring(convert(varchar(12),oper_date,112),1,4) = a.year_month  and branch_no = a.branch_no),0.00) as month_sell2 ");
            sbSQL.Append(" FROM t_da_sell_aim a LEFT JOIN t_bd_branch_info b ON a.branch_no=b.branch_no  ");
            // {0} receives the assembled filter text at the string.Format call below; with no
            // filters it becomes empty and only flag=1 applies.
            sbSQL.Append(" WHERE flag=1 {0}");

            StringBuilder sbWhere = new StringBuilder();

            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim() as string))
            {
                sbWhere.Append(" AND a.year_month = " + "@year_month");
            }

            //机构授权
            string subGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every branch restriction, and a head-office (0000) login that is
            // not an area login gets none either.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    //1.公司自己查看下属的数据                        
                    if (!string.IsNullOrEmpty(subGrantBranch))
                    {
                        sbWhere.AppendFormat(" AND left(a.branch_no,4)={0}", subGrantBranch);
                    }
                    else
                    {
                        // 1=2 is never true, so an operator with no granted branch gets an empty
                        // report instead of every branch.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //2.区域登录时，只查看本区域的数据
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(subGrantBranch))
                        {
                            sbWhere.AppendFormat(" AND left(a.branch_no,4) IN({0})", subGrantBranch);
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }


            string where = sbWhere.Length > 0 ? sbWhere.ToString() : "";
            string sql = string.Format(sbSQL.ToString(), where);
            return sql;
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
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim() as string))
            {
                parms.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return parms;
        }
    }
}
