/*
 * Supplies the SQL pieces for a per-brand sales analysis report through overrides of
 * BaseReportAppService hooks. GetSqlString joins each report row to its item and then to the brand
 * table, applies optional year, branch and branch-area filters plus an access scope based on
 * operator and login branch, and groups by brand code and name. GetParams binds the placeholders
 * that the optional filters introduce, using identical conditions. Totals expressions and a
 * default sort on group_no complete the set.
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
    public class RptSalesMonthAnalysisBrandAppService : BaseReportAppService<RptSalesMonthAnalysisBrandDTO>
    {
        #region 重写动态语句

        /// <summary>
        /// Produces one row per brand across all branches in scope. Branch filters still apply to
        /// a.branch_no, even though the rows are grouped by brand.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                        string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,
                        string currentAreaNo)
        {
            var strSql = new StringBuilder();

            strSql.Append("SELECT group_no=b.item_brand, group_name=c.item_brandname, sum(amt_1)  as amt_1, sum(amt_2)  as amt_2, sum(amt_3)  as amt_3, sum(amt_4)  as amt_4, sum(amt_5)  as amt_5, sum(amt_6)  as amt_6, sum(amt_7)  as amt_7, sum(amt_8)  as amt_8,");
            strSql.Append(
                " sum(amt_9)  as amt_9, sum(amt_10) as amt_10,sum(amt_11) as amt_11,sum(amt_12) as amt_12,");
            strSql.Append(
                " sum(prof_1)  as prof_1, sum(prof_2)  as prof_2,  sum(prof_3)  as prof_3,  sum(prof_4)  as prof_4,");
            strSql.Append(
                " sum(prof_5)  as prof_5,  sum(prof_6)  as prof_6,  sum(prof_7)  as prof_7,  sum(prof_8)  as prof_8,  sum(prof_9)  as prof_9,  sum(prof_10) as prof_10, ");
            strSql.Append(
                " sum(prof_11) as prof_11, sum(prof_12) as prof_12 ");
            // Rows whose item has no brand, or whose brand has no t_bd_item_brand entry, keep NULL
            // brand columns and fall into a single NULL group.
            strSql.Append(
                "  FROM RptSalesMonthAnalysis a left join t_bd_branch_info d on a.branch_no=d.branch_no left join t_bd_item_info b on a.item_no = b.item_no  left join t_bd_item_brand c on b.item_brand = c.item_brand    {0}");
            var strWhere = new StringBuilder();
            // The same key test appears in GetParams, so each placeholder added here is matched by
            // a bound value.
            if (conditions.ContainsKey("create_year") &&
                !string.IsNullOrEmpty(conditions["create_year"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_year=@create_year");
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match, since the bound value ends in %: input 12 keeps branches 1201 and
                // 1299.
                strWhere.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") &&
                !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // A branch missing from t_bd_branch_info has NULL branch_clsno and is excluded
                // while this filter is active.
                strWhere.Append(" AND d.branch_clsno like @branch_area "); 
            }
             // The grant string is fetched once. Depending on the login it is spliced into the
             // SQL, used as an IN list, or only checked for emptiness.
             var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips all scope clauses, so only the optional filters limit the rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // Every scope clause compares the first four characters of a.branch_no. A
                    // header login covers branches under grantBranch, while any other login covers
                    // only rows whose prefix equals it.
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
                        // Always false, so an operator with no granted branch gets an empty
                        // result.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is inserted unquoted into IN(), so its text must already
                        // form a valid SQL list.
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
                        // grantBranch is not used in the SQL here, and the subquery removes
                        // prefixes of branches that have a header other than 0000 or trade_type 1.
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }
            // Sits after the filters inside {0}. item_brandname is grouped because it appears in
            // the select list.
            strWhere.Append(" GROUP BY b.item_brand,c.item_brandname  ");
            var sqlWhere = strWhere.Length > 0 ? string.Format("where 1=1 {0}", strWhere) : "";
            // The WHERE text is passed as an argument rather than as a format string, so braces in
            // it are left alone.
            var sqlString = string.Format(strSql.ToString(), sqlWhere);
            return sqlString;
        }

        /// <summary>
        /// Re-sums each of the 24 columns under its own alias, giving totals with the same column
        /// names as the per-brand rows.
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
            // For this report, group_no is the brand code.
            return "group_no asc ";
        }

        #endregion

        #region 赋值参数


        /// <summary>
        /// Binds trimmed values for each optional filter whose key is present and non-blank. time
        /// is ignored, and scope values are not parameters.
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
                // The % goes after the trimmed text. Wildcard characters inside the input are not
                // escaped.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") &&
               !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return param;
        }
        #endregion


    }
}
