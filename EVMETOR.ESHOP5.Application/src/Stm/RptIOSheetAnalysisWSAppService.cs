/*
 * Builds a report that totals approved transfer sheets (trans_no 'IO') by outgoing branch and
 * incoming branch, looking up both branch names from the branch table. GetSqlString fills the
 * WHERE clause with join predicates, optional date and branch filters, and an access filter
 * derived from the operator, login branch and area login. GetParams then supplies a value for each
 * optional placeholder. Both methods test the same condition keys in the same way, so a parameter
 * exists exactly when its predicate was written.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptIOSheetAnalysisWSAppService : BaseReportAppService<RptIOSheetAnalysisWSDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the whole WHERE clause. Because the three tables are listed with
            // commas, the joins happen only through the predicates appended below.
            string sourceSql = @"select
                            a.branch_no,branch_name = ( SELECT  branch_name
                                                    FROM    t_bd_branch_info
                                                    WHERE   branch_no = a.branch_no
                                                  ) ,--调出仓库名称
                            a.d_branch_no,d_branch_name = ( SELECT    branch_name
                                                      FROM      t_bd_branch_info
                                                      WHERE     branch_no = a.d_branch_no
                                                    ) ,--调入仓库名称
                            SUM(b.real_qty) as real_qty,SUM(b.sub_amt) as sub_amt
                            from t_im_sheet_master a,t_im_sheet_detail b,t_bd_item_info c
                            {0}
                            group by a.branch_no,a.d_branch_no";

            StringBuilder sql = new StringBuilder();

            // These two lines tie detail rows and item rows to their master sheet; without them
            // the FROM list would form a cross product.
            sql.Append(" AND b.sheet_no = a.sheet_no");
            sql.Append(" AND b.item_no = c.item_no");
            // Restricts rows to transfer sheets that have been approved.
            sql.Append(" AND a.trans_no = 'IO'");
            sql.Append(" AND a.approve_flag = '1'");

            // The date and branch predicates use the same key checks as GetParams, so every
            // placeholder written here gets a matching parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.d_branch_no LIKE @d_branch_no");
            }

            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            

            // Operator 1001 gets no access restriction. A login at any branch other than 0000 is
            // limited to sheets whose branch_flag starts with grantBranch, and an empty grant
            // writes 1=2, which returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sql.AppendFormat(" AND left(a.branch_flag,4)={0}", grantBranch);
                    }
                    else
                    {
                        sql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // At branch 0000 only an area login is restricted, to the IN list built from
                    // grantBranch; a non-area login at 0000 sees every branch.
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            sql.AppendFormat(" AND left(a.branch_flag,4) IN({0})", grantBranch);
                        }
                        else
                        {
                            sql.Append(" AND 1=2");
                        }
                    }
                }
            }

            // The join lines are always appended, so sql is never empty here and the query always
            // gets " WHERE 1=1  AND b.sheet_no = a.sheet_no ..." in place of {0}.
            string strWork = sql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sql.ToString()) : "";
            string fillintSql = string.Format(sourceSql, strWork);

            return fillintSql;
        }

        /// <summary>
        /// These totals sum the already grouped real_qty and sub_amt columns under their own names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 报表单独处理条件部分参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Unlike the daily settlement reports, this adds no date parameter when the key is
            // missing or blank, which matches the predicate GetSqlString leaves out.
            List<SqlParameter> _paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                // If the value converts to null, the 1900 fallback is still sent, so the predicate
                // accepts every later work_date.
                if (tempDateTime != null)
                {
                    beginTime = tempDateTime.Value;
                }
                _paramList.Add(new SqlParameter("@beginDate",  beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                {
                    // An end date from today onward takes the caller's time stamp when one is
                    // given; otherwise the end is stretched to 23:59:59 of that day, and a null
                    // conversion leaves the year 9999.
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果用户输入结束日期为当天日期时，优先使用前台传回来的服务器时间戳
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                _paramList.Add(new SqlParameter("@endDate", endTime));

            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Both branch filters are trimmed and suffixed with % to match the LIKE
                // predicates, so "01" matches every branch code starting with 01.
                _paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }

            return _paramList;
        }
    }
}
