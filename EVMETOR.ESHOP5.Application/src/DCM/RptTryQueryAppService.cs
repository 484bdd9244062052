/*
 * Builds the query for the approved requisition listing. Two SELECTs over t_im_sheet_master, one
 * for trans_no 'TY' and one for 'TA', are joined by UNION, and an outer WHERE then filters them by
 * the operator's branch rights. GetSqlString assembles three WHERE fragments and puts them into
 * the template with string.Format, while GetParams supplies the values behind the @ placeholders.
 * Both methods test each condition the same way, so a placeholder appears only when its parameter
 * exists. GetSumSqlString and GetDefaultSort are the other overridden hooks.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTryQueryAppService: BaseReportAppService<RptTryQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId
            , string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {2} takes the 'TY' filter for the first SELECT, {0} the 'TA' filter for the second,
            // and {1} the rights filter on aa. A UNION takes its column names from its first
            // SELECT, and both SELECTs list a.branch_no first and a.d_branch_no second. After the
            // outer select swaps the names back, every row has branch_no = a.branch_no and
            // d_branch_no = a.d_branch_no, with the name columns matching those codes. Status
            // codes 0–5 become text labels and any other code becomes an empty string; only the
            // second SELECT treats a null status as code 0. valid_date is work_date plus 30 days.
            string sql = @" 
            select branch_no as d_branch_no ,d_branch_no as branch_no,branch_name as dbranch_name,dbranch_name as branch_name,work_date,sheet_no,order_status,valid_date,sheet_amt
                            from (SELECT a.branch_no as d_branch_no,   
                                 a.d_branch_no as branch_no,  
                                 dbo.fn_get_branch_name(a.branch_no) as dbranch_name,
                                 dbo.fn_get_branch_name(a.d_branch_no) as branch_name,                 
                                 a.work_date as work_date,
                                 a.sheet_no,a.sheet_amt,   
                               ( case a.order_status when '0' then '待处理' 
                                                     when '1' then '部分发货'
                                                     when '2' then '全部发货' 
                                                     when '3' then '部分收货' 
                                                     when '5' then '终止' 
                                                     when '4' then '全部收货' else '' end) as  order_status,
                                 a.work_date+30 as valid_date    
                            FROM t_im_sheet_master a
                            {2}
                            union
                            SELECT 
                                 --a.d_branch_no as branch_no, a.branch_no as d_branch_no,    
                                 --dbo.fn_get_branch_name(a.d_branch_no) as branch_name,    
                                 --dbo.fn_get_branch_name(a.branch_no) as dbranch_name,  
                                 a.branch_no,   
                                 a.d_branch_no,  
                                 dbo.fn_get_branch_name(a.branch_no) as branch_name,
                                 dbo.fn_get_branch_name(a.d_branch_no) as dbranch_name,                
                                 a.work_date as work_date,
                                 a.sheet_no,a.sheet_amt,   
                               ( case isnull(a.order_status,'0') when '0' then '待处理' 
                                                     when '1' then '部分发货'
                                                     when '2' then '全部发货' 
                                                     when '3' then '部分收货' 
                                                     when '5' then '终止' 
                                                     when '4' then '全部收货' else '' end) as  order_status,
                                 a.work_date+30 as valid_date    
                            FROM t_im_sheet_master a
                           {0}
                    )aa
            {1}";

            // 补货申请查询
            StringBuilder wb = new StringBuilder();// 总部补退申请
            // wb collects the 'TA' conditions and y the 'TY' ones; both require approve_flag '1',
            // so only approved sheets appear.
            StringBuilder y = new StringBuilder();// 总部补退申请
            wb.Append(" AND a.trans_no = 'TA'");
            wb.Append(" AND a.approve_flag = '1'");
            y.Append(" AND a.trans_no = 'TY'");
            y.Append(" AND a.approve_flag = '1'");
            // Date and branch clauses go into both fragments alike, so both halves of the UNION
            // are filtered the same way. Each is added under the same non-blank test GetParams
            // uses to add @beginDate, @endDate, @branch_no and @d_branch_no.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wb.Append(" AND a.work_date >= @beginDate");
                y.Append(" AND a.work_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wb.Append(" AND a.work_date <= @endDate");
                y.Append(" AND a.work_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams ends this parameter with %, so this is a prefix match on the branch
                // code.
                wb.Append(" AND a.branch_no like @branch_no");
                y.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                wb.Append(" AND a.d_branch_no like @d_branch_no");
                y.Append(" AND a.d_branch_no like @d_branch_no");
            }
            
            // 权限过滤
            // 如果机构登录，将此机构设置为查询条件机构，并向查询结果追加该机构的上级机构
            // 如果区域登录或office登录，判断查询条件机构中是否含有当前机构的分级机构，有的话，将此机构设置为查询条件机构，并向查询结果追加该机构的上级机构
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // 非admin
            StringBuilder wbGrant= new StringBuilder();
            // Operator 1001 skips rights filtering and sees all branches.
            if (currentOperId != "1001")
            { 
                // A branch login is limited to rows where either branch code's first four
                // characters appear in grantBranch, so a longer code matches through its
                // four-character prefix. An empty grantBranch gives AND 1=2, which returns no
                // rows.
                if (currentBranchNo != "0000")
                {
                    // 如果是机构登录，需限定查询该机构和其下级机构的数据
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        wbGrant.AppendFormat(" AND (left(aa.branch_no,4) IN({0}) or left(aa.d_branch_no,4) IN({0}))", grantBranch);
                    }
                    else
                    {
                        wbGrant.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")//总部登录
                {
                    // 关区登录故而判断
                    if (isAreaLogin)
                    {
                        // A 0000 login through an area gets the same prefix filter, or no rows if
                        // grantBranch is empty. A plain 0000 login adds no clause and sees every
                        // branch.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            wbGrant.AppendFormat(" AND (left(aa.branch_no,4) IN({0}) or left(aa.d_branch_no,4) IN({0}))", grantBranch);
                        }
                        else
                        {
                            wbGrant.Append(" AND 1=2");
                        }
                    }
                }
            }

            // WHERE 1=1 lets every fragment start with AND. wb and y always hold the trans_no and
            // approve_flag clauses, so mWhere and yWhere are never empty. mwGrant is empty when no
            // rights clause was added, which leaves the outer query without a WHERE.
            string mWhere = wb.Length > 0 ? string.Format(" WHERE 1=1 {0}", wb.ToString()) : "";
            string mwGrant = wbGrant.Length > 0 ? string.Format(" WHERE 1=1 {0}", wbGrant.ToString()) : "";
            string yWhere = y.Length > 0 ? string.Format(" WHERE 1=1 {0}", y.ToString()) : "";
            // Argument order matters: mWhere fills {0} ('TA', second SELECT), mwGrant fills {1}
            // (outer) and yWhere fills {2} ('TY', first SELECT). The rights clause refers to aa,
            // so it only works in {1}.
            string fullSql = string.Format(sql, mWhere, mwGrant, yWhere);
            return fullSql;
        }

        protected override string GetSumSqlString()
        {
            // Only sheet_amt is summed, matching the RptTryQueryDTO property of that name.
            return $@"SUM(sheet_amt) AS sheet_amt";
        }
        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the final branch_no column, which holds a.branch_no.
            return "branch_no asc";
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds only the parameters that GetSqlString's clauses reference, under the same
            // non-blank tests.
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                // Lower bound kept when the non-blank text converts to a null date.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    beginTime = date.Value;
                }
                sqlParameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                // From today's date onward, with a time supplied, the bound is that time.
                // Otherwise it is the parsed date plus 23:59:59, so a past date at midnight covers
                // its whole day.
                if (date.HasValue)
                {
                    // 如果搜索的结束时间等于当前时间，则实用当前时间，为了防止出现 结束时间小于实际时间导致的无数据 的情况。
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        var date1 = date.Value.AddHours(23)
                                                .AddMinutes(59)
                                                .AddSeconds(59);
                        endTime = date1;
                    }
                }
                sqlParameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % turns the LIKE in GetSqlString into a prefix match; for example,
                // 01 matches 0101.
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlParameters;
        }
    }
}
