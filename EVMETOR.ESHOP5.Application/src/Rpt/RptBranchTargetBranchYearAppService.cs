/*
 * Builds the yearly branch target report by pairing each target row with actual sales and gross
 * profit summed from the daily summary table. GetSqlString assembles the query with optional
 * filters and the operator's branch restriction, and GetParams supplies the matching parameters.
 * Both methods test each condition the same way, so a filter and its parameter must always change
 * together.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchTargetBranchYearAppService : BaseReportAppService<RptBranchTargetBranchYearDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot takes the extra conditions through string.Format, so any literal brace
            // added here must be doubled. Table b sums daily rows per branch and per first four
            // characters of oper_date. The join takes every branch whose number starts with the
            // target's code_id, so code 01 collects 0101 and 0102. isnull makes a target without
            // sales show 0. A zero target gives '0.00' instead of dividing; otherwise 1500 sold
            // against 2000 gives text starting with 75 and ending in %.
            string sqlTemplate = @"select t.year_month,t.code_id,c.branch_name as code_name,t.sale_amt as target_sale_amt,t.profit_amt as target_profit_amt,t.plan_type,
		                            sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额
		                            case when t.sale_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.sale_amt,0.00))/t.sale_amt*100)+'%'  end as target_sale_per,--销售完成率
		                            sum(isnull(b.profit_amt,0.00))as profit_amt,--毛利金额
		                            case when t.profit_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.profit_amt,0.00))/t.profit_amt*100)+'%'  end as target_profit_per--毛利完成率
                            from t_da_sale_target t
                            left join 
                            (Select left(oper_date,4)as oper_date,branch_no, sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt )as sale_amt,SUM(avg_profit_amt)as profit_amt 
                            from t_da_jxc_daysum 
                            group by branch_no,left(oper_date,4)
                            )b 
                            on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                            inner join t_bd_branch_info c on t.code_id=c.branch_no
                            where t.plan_type='0'
                            and t.time_type='1' {0}
                            group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.branch_name,t.profit_amt
                            ";
            StringBuilder extCond = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                extCond.Append(" and t.code_id like @code_id ");
            }

            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                extCond.Append(" and t.year_month like @year_month ");
            }

            // br goes verbatim inside IN(...), so it must already be a SQL value list.
            string  br= GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
       
            // Operator 1001 gets no branch restriction. Other operators are limited to br when
            // their branch is not 0000, or when it is 0000 with an area login. An empty br adds
            // 1=2, so no rows return. A 0000 login without area login stays unrestricted.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                   
                    if (!string.IsNullOrEmpty(br))
                    {
                        extCond.AppendFormat(" and t.code_id IN({0})", br);
                    }
                    else
                    {
                        extCond.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //区域帐号登录，则区域查询
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(br))
                        {

                            extCond.AppendFormat(" AND t.code_id IN({0})",br); //仅已区域下门店  
                        }
                        else
                        {


                            extCond.Append(" AND 1=2");

                        }
                    }
                }
            }
            string cond = extCond.ToString();
            string sql = string.Format(sqlTemplate, cond);
            return sql;
        }

        /// <summary>
        /// Totals skip the two completion rates, which are text.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "sum(target_sale_amt) as target_sale_amt,sum(sale_amt) as sale_amt,sum(target_profit_amt) as target_profit_amt,sum(profit_amt) as profit_amt ";
        }

        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // The value is trimmed but gets no wildcard, so like @code_id matches only the typed
            // code, unless the value holds wildcards itself.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@code_id", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return sqlParameters;
        }
    }
}
