/*
 * Builds the monthly branch sales-target report: each target row for a branch code and month is
 * joined to that month's summed sales and profit and shown with completion rates. GetSqlString
 * fills the {0} slot of the query with optional filters and branch-access limits. GetParams
 * supplies the matching @code_id and @year_month values, so both methods must add a filter under
 * the same condition. GetSumSqlString and GetDefaultSort supply the aggregate list and the
 * ordering.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchTargetBranchMonthAppService : BaseReportAppService<RptBranchTargetBranchMonthDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,String currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // b sums t_da_jxc_daysum per branch and per first seven characters of oper_date, which
            // must equal t.year_month in that form. The join uses LIKE code_id+'%', so a target
            // set on a code covers every branch whose code starts with it. Completion rates are
            // text: sales of 1500 against a target of 2000 give 1500/2000*100 = 75 plus '%', with
            // decimal places from SQL Server's division. A zero target gives '0.00' with no '%'.
            string sql = @"select t.year_month,t.code_id,c.branch_name as code_name,t.sale_amt as target_sale_amt,t.profit_amt as target_profit_amt,t.plan_type,
		                            sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额
		                            case when t.sale_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.sale_amt,0.00))/t.sale_amt*100)+'%'  end as target_sale_per,--销售完成率
		                            sum(isnull(b.profit_amt,0.00))as profit_amt,--毛利金额
		                            case when t.profit_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.profit_amt,0.00))/t.profit_amt*100)+'%'  end as target_profit_per--毛利完成率
                            from t_da_sale_target t
                            left join 
                            (Select left(oper_date,7)as oper_date,branch_no, sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt )as sale_amt,SUM(avg_profit_amt)as profit_amt 
                            from t_da_jxc_daysum 
                            group by branch_no,left(oper_date,7)
                            )b 
                            on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                            inner join t_bd_branch_info c on t.code_id=c.branch_no
                            where t.plan_type='0'
                            and t.time_type='0' {0}
                            group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.branch_name,t.profit_amt
                            ";
            // Each clause here needs a parameter that GetParams adds under the same test;
            // otherwise the query refers to an undeclared @ name.
            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" and t.code_id like @code_id ");
            }
            if (conditions.ContainsKey("year_month")
                && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                where.Append(" and t.year_month like @year_month ");
            }

            // Operator "1001" gets no branch limit. Any other operator on a branch other than
            // "0000" is limited to grantBranch; on "0000", only area logins are limited. An empty
            // grantBranch adds AND 1=2, which matches no row. grantBranch is spliced into IN(...)
            // as text, so it must already be a SQL value list.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    //不是总部账户
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //授权门店不为空
                        where.AppendFormat(" and t.code_id IN({0})", grantBranch);
                    }
                    else
                    {
                        //授权门店为空，无法看到任何门店的报表
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //若是总部门店
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            where.AppendFormat(" AND t.code_id IN({0})", grantBranch);
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                }
            }

            string whereText = where.ToString();

            // string.Format inserts the filters at {0}, ahead of GROUP BY. Any literal '{' or '}'
            // added to the SQL text would need doubling.
            string ret = string.Format(sql, whereText);
            return ret;
        }

        protected override string GetSumSqlString()
        {
            // Only the amount columns are summed; the completion-rate strings get no total here.
            return @"sum(target_sale_amt) as target_sale_amt,sum(sale_amt) as sale_amt,sum(target_profit_amt) as target_profit_amt,sum(profit_amt) as profit_amt ";
        }

        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Sent without '%', so LIKE matches the code exactly unless the user types a
                // wildcard. The same holds for @year_month below.
                ret.Add(new SqlParameter("@code_id", conditions["branch_no"].ToObject<string>().Trim() ));
            }
            if (conditions.ContainsKey("year_month")
                && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return ret;
        }
    }
}
