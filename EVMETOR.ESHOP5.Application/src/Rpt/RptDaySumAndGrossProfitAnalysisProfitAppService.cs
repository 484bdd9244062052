/*
 * Produces a daily sales and gross profit report per branch, split into overall, retail (pos_) and
 * wholesale (so_) figures, for the shared report base class to run. GetSqlString builds the row
 * query as a format template and fills its {0} slot with a branch filter built from the optional
 * branch_no condition and the operator's grant scope. GetParams supplies the date bounds and the
 * matching @branch_no. GetSumSqlString recomputes the three margin ratios from summed totals, and
 * the grid column control names the same aliases in its field values.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaySumAndGrossProfitAnalysisProfitAppService : BaseReportAppService<RptDaySumAndGrossProfitAnalysisProfitDTO>
    {
        /// <summary>
        /// 获取权限权限管理的门店Sql
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // Each rate is profit over amount and is 0 when the amount sums to 0, which avoids
            // division by zero. Retail cost multiplies cost_price by a quantity that includes
            // pos_send_qty, while retail amount excludes it. {0} sits before the non-zero filter
            // and GROUP BY, so appended text must start with AND. The template must hold no other
            // braces, or string.Format throws.
            sb.Append(@" SELECT a.branch_no, a.oper_date,
                                 dbo.fn_get_branch_name(a.branch_no) as branch_name,
                                 sum(a.avg_cost_amt) as avg_cost_amt, --销售总成本
                                 sum(a.avg_profit_amt) as avg_profit_amt,  --销售毛利
                                 sum(pos_amt - pos_ret_amt + so_amt) as total_amt, --销售金额
                                 case isnull(sum(pos_amt - pos_ret_amt + so_amt),0) when 0 then 0 else
                                 isnull(sum(a.avg_profit_amt),0) / isnull(sum(pos_amt - pos_ret_amt + so_amt),0) end  avg_rate, -- 销售毛利率

                                sum( pos_qty - pos_ret_qty + pos_send_qty) as sale_qty, --零售数量
                                 sum( pos_amt - pos_ret_amt ) as sale_amt, --零售金额
                                 sum(cost_price *(pos_qty - pos_ret_qty + pos_send_qty)) as sale_cost, --零售成本
                                 sum((pos_amt - pos_ret_amt) - cost_price * (pos_qty - pos_ret_qty + pos_send_qty)) as sale_profit,--零售毛利
                                 case isnull(sum( pos_amt - pos_ret_amt ),0) when 0 then 0 else
                                 isnull((sum((pos_amt - pos_ret_amt) - cost_price * (pos_qty - pos_ret_qty + pos_send_qty))),0) / isnull(sum( pos_amt - pos_ret_amt ),0) end sale_rate, --零售毛利率

                                 sum(a.so_qty) as so_qty, --批发数量 
		                         sum(a.so_amt) as so_amt,  --批发金额
		                         sum(cost_price*so_qty) as so_cost, --批发成本
		                         sum(a.so_amt- a.cost_price * a.so_qty) as so_profit, --批发毛利
                                 case isnull(sum(a.so_amt),0) when 0 then 0 else 
                                 isnull(sum(a.so_amt- a.cost_price * a.so_qty),0)/isnull(sum(a.so_amt),0) end so_rate --批发毛利率
                        FROM t_da_jxc_daysum a
                        WHERE (CONVERT(datetime,a.oper_date) between @oper_date_start and @oper_date_end )  {0} 
                              --and (a.pos_qty <> 0 or a.pos_ret_qty <> 0 or a.pos_send_qty <> 0 ) 
                              and (isnull(a.pos_qty,0) <> 0 or isnull(a.pos_ret_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(a.pos_send_qty,0) <> 0 ) 
                              group by a.branch_no,a.oper_date
                          ");//过滤 批发数量 ，零售数量，退货数量，赠送数量 都无的记录
            // Collects extra WHERE terms; when nothing is added, {0} formats to an empty string.
            StringBuilder limit = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                limit.Append(" AND a.branch_no like @branch_no");
            }
            // Grant scope from the base class, used below as a single value or as an IN list
            // depending on the case. An empty result leads to no rows.
            string authBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator '1001' gets no branch restriction.
            if (currentOperId != "1001")
            {
                // For a login branch other than '0000', rows are matched on the first four
                // characters of branch_no.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(authBranchNo))
                    {
                        // A header branch sees branches whose branch_header equals the grant
                        // value, plus the trade_type '1' branch with that number. Any other branch
                        // sees only its own four-character prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                             limit.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + authBranchNo + " or (trade_type = '1' and branch_no =" + authBranchNo + ") )");
                        }
                        else
                        {
                            limit.Append(" AND left(a.branch_no,4)=" + authBranchNo);
                        }
                    }
                    else
                    {
                        // 1=2 is always false, so the report returns nothing, not everything, when
                        // no grant is found.
                        limit.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(authBranchNo))
                    {
                        limit.Append(" AND left(a.branch_no,4) IN(" + authBranchNo + ")");
                        limit.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        limit.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(authBranchNo))
                    {
                        limit.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        limit.Append(" AND 1=2");
                    }
                }
            }
            // Only {0} is replaced; the parameters are bound separately from GetParams.
            string sql = string.Format(sb.ToString(), limit.ToString());

            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Ratios are recomputed from summed columns, not by summing row ratios. Rows with
            // profit 10 on 100 and 30 on 100 total 40/200 = 0.2, not 0.4.
            return @"SUM(total_amt) AS total_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     CASE ISNULL(SUM(total_amt),0) WHEN 0 THEN 0 ELSE ISNULL(SUM(avg_profit_amt),0)/ISNULL(SUM(total_amt),0) END  avg_rate ,
                     SUM(sale_amt) AS sale_amt,SUM(sale_cost) AS sale_cost,SUM(sale_profit) AS sale_profit,
                     CASE ISNULL(SUM(sale_amt),0) WHEN 0 THEN 0 ELSE ISNULL(SUM(sale_profit),0)/ISNULL(SUM(sale_amt),0) END sale_rate,
                     SUM(so_amt) AS so_amt,SUM(so_cost) AS so_cost,SUM(so_profit) AS so_profit,
                     CASE ISNULL(SUM(so_amt),0) WHEN 0 THEN 0 ELSE ISNULL(SUM(so_profit),0)/ISNULL(SUM(so_amt),0) END so_rate";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();

            //表示不限日期
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // Same date handling as the daily profit report, but bound as @oper_date_start and
            // @oper_date_end to match this query's BETWEEN.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null)
                {
                    beginDate = begin.Value;
                }
            }
            paramList.Add(new SqlParameter("@oper_date_start", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    // From today onward the caller's time caps the end. An earlier end day extends
                    // to 23:59:59, so the converted oper_date of that day stays inside the range.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@oper_date_end", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Added under the same test that emits the LIKE in GetSqlString; the trailing %
                // makes it a prefix match.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }
}
