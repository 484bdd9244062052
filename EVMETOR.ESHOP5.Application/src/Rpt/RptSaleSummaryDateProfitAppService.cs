/*
 * Builds a profit report with one row per branch and day. GetSqlString assembles the aggregate
 * query from criteria fragments, and GetParams supplies the values under the same condition keys,
 * so each @name in the query has a parameter. Unlike the class summary, cost is recomputed from
 * net quantity times cost_price. Sales are also split into a POS part and a wholesale part. Grant
 * strings from the base class go ahead of the user's own filters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryDateProfitAppService : BaseReportAppService<RptSaleSummaryDateProfitDTO>
    {
        #region GetSqlString
        /// <summary>
        /// Splices item, branch and sale-way criteria into {0}, {1} and {2}; {0} and {1} extend
        /// inner-join ON clauses, so those fragments too must start with AND. As a worked case, a
        /// branch-day with sales 200, net quantity 10 at cost_price 15 and kb_amt2 5 gets cost 150,
        /// profit 55 and rate 0.275. pos_amt is POS sales less returns. pf_amt sums so_amt alone
        /// and is null when every so_amt in the group is null. Groups use the stored oper_date
        /// value.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Cost here is net quantity times cost_price, and profit is net sales less that cost
            // plus kb_amt2. A null amount or quantity column inside a row is counted as 0, so the
            // row stays in the sum. The margin divisor falls back to
            // 1 only when it is null, and the CASE has already sent null and zero to 0. The {2}
            // placeholder follows the zero-row filter, so what goes in must start with AND.
            String sqlString = @"SELECT b.branch_no,b.branch_name,a.oper_date,
                                   SUM(isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)+isnull(a.so_amt,0)) AS so_amt,
                                   SUM((isnull(a.pos_qty,0)-isnull(a.pos_ret_qty,0)+isnull(a.pos_send_qty,0)+isnull(a.so_qty,0))*a.cost_price) AS avg_cost_amt,
                                   SUM(isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)) AS pos_amt,
                                   SUM(a.so_amt) AS pf_amt,
                                   isnull(sum(isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)+isnull(a.so_amt,0)-(isnull(a.pos_qty,0)-isnull(a.pos_ret_qty,0)+isnull(a.pos_send_qty,0)+isnull(a.so_qty,0))*a.cost_price + isnull(A.kb_amt2,0)),0) AS avg_profit_amt,
                                   CASE ISNULL(SUM(isnull(a.so_amt,0)+isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)),0) WHEN 0 THEN 0 
                                   ELSE (ISNULL(SUM(isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)+isnull(a.so_amt,0)-(isnull(a.pos_qty,0)-isnull(a.pos_ret_qty,0)+isnull(a.pos_send_qty,0)+isnull(a.so_qty,0))*a.cost_price + isnull(A.kb_amt2,0)),0)) /ISNULL(SUM(isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)+isnull(a.so_amt,0)),1) END AS avg_rate,
                                   sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(c.sale_tax,0))) as not_tax_amt,
                                   sum(((isnull(a.pos_qty,0)-isnull(a.pos_ret_qty,0)+isnull(a.pos_send_qty,0)+isnull(a.so_qty,0))*a.cost_price)/(1+isnull(c.sale_tax,0))) as not_tax_cost_amt,
                                   isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt 
                                   FROM t_da_jxc_daysum a
                                   INNER JOIN t_bd_item_info c ON c.item_no= a.item_no {0} 
                                   INNER JOIN t_bd_branch_info b ON b.branch_no=a.branch_no {1} 
                            WHERE (CONVERT(varchar(10),a.oper_date,20) BETWEEN @beginDate AND @endDate) 
                            and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(a.pos_ret_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                            {2} 
                            GROUP BY b.branch_no,oper_date,b.branch_name ";

            #region 查询条件
            // The builders fill {0}, {1} and {2} in order. There is no supplier filter here, but
            // items can also be narrowed by item number.
            StringBuilder item_info_sql_criteria = new StringBuilder();
            StringBuilder branch_sql_criteria = new StringBuilder();
            StringBuilder sale_way_sql_criteria = new StringBuilder();
            //商品权限
            String item_info_grant = GrantByClass("c", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            item_info_sql_criteria.Append(item_info_grant);

            string item_brand_grant = GrantByBrand("c", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            item_info_sql_criteria.Append(item_brand_grant);
            //商品大类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                item_info_sql_criteria.Append(" AND c.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !(string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim())))
            {
                item_info_sql_criteria.Append(" AND c.item_brand like @item_brand ");
            }

            //商品编号
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                // Like the class and brand filters, item_no is a prefix match because GetParams
                // ends its value with %.
                item_info_sql_criteria.Append(" and c.item_no like @item_no ");
            }

            //门店
            String branch_grant = GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            branch_sql_criteria.Append(branch_grant);

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                branch_sql_criteria.Append(" AND b.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("sale_way") && !(string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                // sale_way tests a column of the daily row, so it goes into {2} rather than into a
                // join.
                sale_way_sql_criteria.Append(" AND a.item_sup_flag like @sale_way ");
            }
            String resultSqlString = string.Format(sqlString, item_info_sql_criteria, branch_sql_criteria, sale_way_sql_criteria);
            return resultSqlString;
            #endregion

        }
        #endregion
        /// <summary>
        /// Totals-row expression with names matching the query's aliases. The rate is again summed
        /// profit over summed sales, and is 0 when sales sum to 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            String sumSqlString = @"SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(pos_amt) AS pos_amt,SUM(pf_amt) AS pf_amt,SUM(avg_profit_amt) AS avg_profit_amt";
            return sumSqlString;
        }
        /// <summary>
        /// Orders each branch's rows together, by date within the branch.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // Rows are compared at their day's midnight, so a begin value with a later time of day
            // excludes that day. A missing begin falls back to the early constant.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? cond_beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (cond_beginDate.HasValue)
                {
                    beginDate = cond_beginDate.Value;
                }
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));

            // Today-or-later end dates take the supplied time when there is one, and others get
            // 23:59:59 added; both keep the end day in range. A missing end uses the far-future
            // constant.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? cond_endDate = conditions["endDate"].ToObject<DateTime?>();
                if (cond_endDate.HasValue)
                {
                    //结束日期如果是今天，则加上时间
                    if (DateTime.Compare(cond_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = cond_endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !(string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim())))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !(string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            return paramList;

        }
    }
}
