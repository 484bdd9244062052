/*
 * Builds the SQL for a per-branch summary of internal flow rows whose trans_no is 'FL', summing
 * the due, paid, outstanding and fl amounts for each branch. GetSqlString writes the joined query
 * with optional date and branch-prefix filters as named parameters, then a data-permission clause,
 * then the GROUP BY. GetParams binds values under the same key checks, so placeholders and
 * parameters stay matched. GetSumSqlString, GetDefaultSort and FLSheetReportSummaryDTO give the
 * base report service the grand-total columns, the sort order and the row shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class FLSheetReportSummaryAppService : BaseReportAppService<FLSheetReportSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Amounts are summed per branch, and no_pay_amt sums the per-row difference; rows of
            // 100/30 and 50/50 give 70.
            string sp_sql = @" 
               SELECT t_bd_branch_info.branch_no,   
                          t_bd_branch_info.branch_name,   
                          should_amt = sum(t_fm_internal_flow.should_amt),   
                          already_amt = sum(t_fm_internal_flow.already_amt),
                          no_pay_amt = sum(t_fm_internal_flow.should_amt - t_fm_internal_flow.already_amt ),
                          fl_amt = sum(t_fm_internal_flow.fl_amt)
               FROM t_fm_internal_flow,   
                          t_bd_branch_info  
	           {0}";
            StringBuilder sb = new StringBuilder();
            sb.Append(" AND t_fm_internal_flow.supcust_no = t_bd_branch_info.branch_no ");
            // trans_no is not table-qualified here; only t_fm_internal_flow among the joined
            // tables is shown to use it.
            sb.Append(" AND trans_no = 'FL'");
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_fm_internal_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_fm_internal_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_fm_internal_flow.supcust_no like @branch_no");
            }
            #region 数据权限
            // grantBranches is inserted as raw SQL text, not as a parameter, so it must already be
            // valid SQL where it is placed.
            string grantBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no permission clause.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        // A header branch covers its child branches plus a trade_type '1' branch
                        // with its own number; any other branch is matched on the first four
                        // characters of supcust_no.
                        if(IsBranchHeader(currentBranchNo))
                        {
                            sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranches);
                        }
                        else
                        {
                            sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4)={0}", grantBranches);
                        }
                    }
                    else
                    {
                        // An empty grant list yields "1=2", so the report returns no rows.
                        sb.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN({0})", grantBranches);
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        // For "0000" without an area login, the grant list only needs to be
                        // non-empty; the SQL excludes branches whose header is not '0000' unless
                        // their trade_type is '5'.
                        sb.Append(" AND left(t_fm_internal_flow.supcust_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }
            #endregion
            // GROUP BY goes into the same builder after every filter, so it lands after the WHERE
            // conditions; any clause added after this line would follow GROUP BY and break the
            // SQL.
            sb.Append(@" 	GROUP BY t_bd_branch_info.branch_no,   
		                    t_bd_branch_info.branch_name");
            // The builder always holds the join clause, so the "WHERE 1=1" form is always used.
            string strWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sqlString = string.Format(sp_sql, strWhere);
            return sqlString;
        }
        protected override string GetSumSqlString()
        {
            // Unlike the detail report, the totals here include fl_amt as well.
            return @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,
                     SUM(no_pay_amt) AS no_pay_amt,SUM(fl_amt) as fl_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            // The checks match GetSqlString, so @beginDate, @endDate and @branch_no are bound
            // exactly when the SQL uses them.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dts = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound used when the token converts to null.
                DateTime ds = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dts != null)
                {
                    ds = dts.Value;
                }
                paras.Add(new SqlParameter("@beginDate", ds));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dts = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound used when the token converts to null.
                DateTime? de = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dts != null)
                {
                    //当天的日期，取服务器当前的时间，比如时间是14:57:30，取值size:124，查不到流水明细，查询截止时间比业务发生时间小
                    if (DateTime.Compare(dts.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        de = time.Value;
                    }
                    else
                    {
                        // A past end day is widened to 23:59:59 so that day's flows are counted in
                        // full.
                        de = dts.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", de));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the trimmed branch code into a prefix pattern; "01"
                // matches "0101".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }
    }

    /// <summary>
    /// Properties carry the grouped columns and sums, named after the SELECT aliases.
    /// </summary>
    public class FLSheetReportSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public Decimal? should_amt { get; set; }
        public Decimal? already_amt { get; set; }
        public Decimal? no_pay_amt { get; set; }
        public Decimal? fl_amt { get; set; }

    }
}
