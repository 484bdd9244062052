/*
 * Supplies the SQL pieces for a per-branch sales analysis report through overrides of
 * BaseReportAppService hooks. GetSqlString fills a SELECT template's {0} slot with optional
 * request filters, an access scope chosen from the operator and login branch, and a GROUP BY on
 * branch. GetParams binds exactly the placeholders those optional filters add, using the same
 * tests. A separate stored procedure call keyed on create_year comes from GetSPSqlString and
 * GetSPParams.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.WebApi.Rpt;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalesMonthAnalysisBranchAppService : BaseReportAppService<RptSalesMonthAnalysisBranchDTO>
    {
        protected override string GetSPSqlString()
        {
            return "exec sp_RptSalesMonthAnalysis @create_year";
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time,
            string currentOperId, string currentBranchNo, bool isAreaLogin,
            string currentAreaNo)
        {
            var param = new List<SqlParameter>();
            // Uses create_year when the key is present and not null, otherwise the current local
            // year and month as yyyy-MM. Unlike GetParams, this value is not trimmed, and a blank
            // string is passed on as is.
            var create_year = conditions.ContainsKey("create_year") && conditions["create_year"] != null
                ? conditions["create_year"].ToObject<string>()
                : DateTime.Now.ToString("yyyy-MM");
            param.Add(new SqlParameter("@create_year", create_year));
            return param;
        }

        /// <summary>
        /// Returns one row per branch, with all 24 columns summed over that branch's rows and the
        /// grouping columns aliased to the names the DTO uses.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                        string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,
                        string currentAreaNo)
        {
            var strSql = new StringBuilder();

            strSql.Append("SELECT group_no=a.branch_no, group_name=d.branch_name, sum(amt_1)  as amt_1, sum(amt_2)  as amt_2, sum(amt_3)  as amt_3, sum(amt_4)  as amt_4, sum(amt_5)  as amt_5, sum(amt_6)  as amt_6, sum(amt_7)  as amt_7, sum(amt_8)  as amt_8,");
            strSql.Append(
                " sum(amt_9)  as amt_9, sum(amt_10) as amt_10,sum(amt_11) as amt_11,sum(amt_12) as amt_12,");
            strSql.Append(
                " sum(prof_1)  as prof_1, sum(prof_2)  as prof_2,  sum(prof_3)  as prof_3,  sum(prof_4)  as prof_4,");
            strSql.Append(
                " sum(prof_5)  as prof_5,  sum(prof_6)  as prof_6,  sum(prof_7)  as prof_7,  sum(prof_8)  as prof_8,  sum(prof_9)  as prof_9,  sum(prof_10) as prof_10, ");
            strSql.Append(
                " sum(prof_11) as prof_11, sum(prof_12) as prof_12 ");
            // {0} later receives the whole WHERE and GROUP BY text. The branch table join supplies
            // both the name and the branch_clsno used by the branch_area filter.
            strSql.Append(
                "  FROM RptSalesMonthAnalysis a left join t_bd_branch_info d on a.branch_no=d.branch_no left join t_bd_item_info c on a.item_no = c.item_no   {0}");
            var strWhere = new StringBuilder();
            // GetParams tests each optional key the same way. If the two checks differ, the SQL
            // names a parameter that is never bound.
            if (conditions.ContainsKey("create_year") &&
                !string.IsNullOrEmpty(conditions["create_year"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_year=@create_year");
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, so this is a prefix match: input 01 becomes
                // 01%, which keeps 0101 but not 1001.
                strWhere.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") &&
                !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Branches without a t_bd_branch_info row have a NULL branch_clsno, so they drop
                // out whenever this filter is on.
                strWhere.Append(" AND d.branch_clsno like @branch_area " );
            }
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets none of the scope clauses below and sees every branch that passes
            // the optional filters.
            if (currentOperId != "1001")
            {
                // Scope clauses look only at left(a.branch_no,4), so a branch number such as
                // 123405 is judged by its prefix 1234.
                if (currentBranchNo != "0000")
                {
                    // grantBranch is written into the SQL without quotes, so it must already be
                    // valid SQL at that spot. Header branches get their own branches plus
                    // themselves when trade_type is 1.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //判定是否为个体门店及所属总部
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //总部语句：分母分子都加上总部本身的业绩（判定于a.branch_no,剔除掉公共门店及个体门店（只有个体所属总部及管理个体所属总部 will add it））
                            strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            //个体语句：
                            strWhere.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // With nothing granted, this always-false condition yields an empty report
                        // instead of an unscoped one.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch is placed inside IN() as it is, so it has to be a list
                        // SQL can read there.
                        strWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )"); //取区域下的所有普通总部门店，但不包括公共门店
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000") //不是区域内总公司登录，则4头不能为0以及公共门店
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // In this case grantBranch is only tested for emptiness and never inserted
                        // into the SQL.
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }
            // This is appended to the same builder as the filters, so it follows them inside {0}.
            // branch_name must be grouped because it is selected.
            strWhere.Append(" GROUP BY a.branch_no, d.branch_name ");
            // where 1=1 lets every clause begin with AND, whichever clauses are present.
            var sqlWhere = strWhere.Length > 0 ? string.Format("where 1=1 {0}", strWhere) : "";
            // Only the template is a format string, so braces inside the WHERE text are not read
            // as placeholders.
            var sqlString = string.Format(strSql.ToString(), sqlWhere);
            return sqlString;
        }

        /// <summary>
        /// Gives all 24 columns re-summed under their own aliases, so totals come out with the same
        /// column names as the grouped rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"  SUM(amt_1) AS amt_1,
                     SUM(amt_2) AS amt_2,
                     SUM(amt_3) AS amt_3,
                     SUM(amt_4) AS amt_4,
                     SUM(amt_5) AS amt_5,
                     SUM(amt_6) AS amt_6,
                     SUM(amt_7) AS amt_7,
                     SUM(amt_8) AS amt_8,
                     SUM(amt_9) AS amt_9,
                     SUM(amt_10) AS amt_10,
                     SUM(amt_11) AS amt_11,
                     SUM(amt_12) AS amt_12,

                     SUM(prof_1) AS prof_1,
                     SUM(prof_2) AS prof_2,
                     SUM(prof_3) AS prof_3,
                     SUM(prof_4) AS prof_4,
                     SUM(prof_5) AS prof_5,
                     SUM(prof_6) AS prof_6,
                     SUM(prof_7) AS prof_7,
                     SUM(prof_8) AS prof_8,
                     SUM(prof_9) AS prof_9,
                     SUM(prof_10) AS prof_10,
                     SUM(prof_11) AS prof_11,
                     SUM(prof_12) AS prof_12
                     ";
        }

        protected override string GetDefaultSort()
        {
            return "group_no asc ";
        }

        /// <summary>
        /// Binds only the optional filter placeholders, with trimmed values. time is unused, and
        /// the scope clauses need nothing here because their values are written into the SQL text.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var param = new List<SqlParameter>();
            if (conditions.ContainsKey("create_year") &&
                !string.IsNullOrEmpty(conditions["create_year"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@create_year", conditions["create_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % is appended after trimming. Any % or _ typed into the value also acts as a
                // LIKE wildcard.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") &&
               !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return param;
        }



    }
}
