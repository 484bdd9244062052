/*
 * Lists suppliers that have no t_pm_sheet_master row dated within a range, turning sale and
 * checkout codes into display text. GetSqlString builds the query with an optional supplier filter
 * and a branch_grant filter chosen from the current branch. GetParams supplies @Suppliert under
 * the same test, plus @beginDate and @endDate on every call, because the base SQL always refers to
 * the two dates.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemNoBusinessAppService : BaseReportAppService<RptItemNoBusinessDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sb = new StringBuilder();
            // IS NOT NULL in the subquery matters, because NOT IN against a list holding a null
            // yields no rows at all. Raw codes are also returned as sale_way1 and check_out_flag1,
            // and a missing checkout day or date becomes 0.
            sb.Append(@"  select  supcust_no,
	                        sup_name,  
	                        sub_no, 
	                         po_cycle , 
                            (case sale_way when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'D' then '租赁' when 'E' then '自产' when 'F' then '扣率代销'  end)as sale_way  ,
                            sale_way as sale_way1 , 
	                        oper_id , 
                            (SELECT oper_name FROM t_sys_operator WHERE t_sys_operator.oper_id=t_bd_supcust_info.oper_id)AS oper_name,
                            (case check_out_flag when 0 then '临时指定' when 1 then '货到付款' when 2 then '指定账期' when 3 then '指定日期' end) as check_out_flag,
                            check_out_flag as check_out_flag1, 
	                        isnull(check_out_day,0) as  check_out_day, 
	                        isnull(check_out_date,0) as check_out_date, 
	                         credit_amt 
                        from t_bd_supcust_info
                        where supcust_flag = 'S'
                        and supcust_no not in (select distinct supcust_no from t_pm_sheet_master WHERE supcust_no IS NOT NULL and oper_date between @beginDate and @endDate)						
                        {0}");
            var conditionStr = new StringBuilder();
            #region 拼接条件

            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Exact match on the supplier number, with no wildcards added in GetParams.
                conditionStr.Append(" AND supcust_no = @Suppliert");

            }
            #endregion
            // Operator "1001" gets no branch filter and sees suppliers of every branch.
            if (currentOperId != "1001")
            {
                var branchSrv = new Domain.Bas.Implement.BranchService();
                var branch = branchSrv.GetBranchInfo(currentBranchNo);
                if (branch != null)
                {
                    // Traced cases: trade_type "1" limits rows to the branch's own branch_no.
                    // Otherwise, a header other than "0000" gives " and ( 1=2 )", which matches
                    // nothing, widened to " or branch_grant = header" only when isSupVisible is
                    // "1". Failing both, branch_grant must be "0000".
                    if (branch.trade_type == "1" || branch.branch_header != "0000")
                    {
                        string branchNo = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                        if (branch.trade_type == "1")
                        {
                            conditionStr.AppendFormat(" and ( branch_grant = '{0}' ", branchNo);
                            conditionStr.Append(" )");
                        }
                        else
                        {
                            conditionStr.AppendFormat(" and ( 1=2 ");
                            if (branch.isSupVisible == "1")
                            {
                                conditionStr.AppendFormat(" or branch_grant = '{0}' ", branchNo);
                            }
                            conditionStr.Append(" )");
                        }
                    }
                    else
                    {
                        conditionStr.AppendFormat(" and branch_grant = '{0}' ", "0000");
                    }
                }
                else
                {
                    // An unknown current branch yields an always-false clause, so the report
                    // returns no rows.
                    conditionStr.Append(" and 1=2 ");
                }
            }
            string conditionsStr = conditionStr.Length > 0 ? conditionStr.ToString() : "";
            string sqlStr = string.Format(sb.ToString(), conditionsStr);
            return sqlStr;
        }
        protected override string GetSumSqlString()
        {
            return "";
        }
        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            #region 条件参数

            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@Suppliert", conditions["supcust_no"].ToObject<string>().Trim()));
            }


            // A missing, blank or null beginDate falls back to this far-past value, so the lower
            // bound excludes nothing.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate")
            && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTime != null)
                {
                    beginDate = (DateTime)beginTime;
                }
            }
            sqlParams.Add(new SqlParameter("@beginDate", beginDate));

            // Without an endDate, the far-future default leaves the upper bound open.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate")
              && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                if (endTime != null)
                {
                    // An end day that is today or later is replaced by time when time is not null,
                    // so the range stops at that moment.
                    if ((DateTime.Compare((DateTime)endTime, DateTime.Now.Date) >= 0)
                        && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // A past end day is widened to 23:59:59 so that BETWEEN includes sheets
                        // from that whole day; a value given at midnight becomes the last second
                        // of that day.
                        endDate = ((DateTime)endTime).AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", endDate));


            #endregion

            return sqlParams;
        }




    }
}
