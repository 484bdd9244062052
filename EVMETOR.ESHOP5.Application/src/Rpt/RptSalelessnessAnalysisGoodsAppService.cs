/*
 * Supplies the query pieces for an item-level report that sets each item's sales over a date range
 * against its current stock. GetParams turns the request conditions into SqlParameters, and
 * GetSqlString builds the matching SQL. GetSqlString appends a filter only under the same
 * key-present-and-non-blank test that made GetParams add its parameter, so every @name in the text
 * has a value. The operator's branch restriction is spliced into the same filter text.
 * GetSumSqlString and GetDefaultSort name columns by the aliases of the main select list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalelessnessAnalysisGoodsAppService : BaseReportAppService<RptSalelessnessAnalysisDTO>
    {
        /// <summary>
        /// The time argument matters only for the end date: it replaces the end when the requested
        /// end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            //设置参数
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // Without a usable date, the range defaults to 1900-01-01 through 9999-01-01, so an
            // absent or blank date leaves that side effectively open.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A key that is present but holds only blanks is treated the same as a missing key,
            // and the default stays.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //开始时间
                DateTime? time1 = conditions["beginDate"].ToObject<DateTime?>();
                if (time1.HasValue)
                {
                    beginDate = time1.Value;
                }
            }
            // Sent as a yyyy-MM-dd string, so any time of day in the begin condition is dropped.
            list.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //结束时间
                DateTime? time2 = conditions["endDate"].ToObject<DateTime?>();
                if (time2.HasValue)
                {
                    // Example: with an end date of today and time given, the end is time itself.
                    // An earlier end date, such as the 5th, becomes the 5th at 23:59:59. Today
                    // without time takes the same 23:59:59 path.
                    if (DateTime.Compare(time2.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = time2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // Unlike the begin date, the end keeps its time of day in the string. The query's
            // CONVERT to CHAR(10) then keeps only the first ten characters, the yyyy-MM-dd part,
            // for the inclusive BETWEEN.
            list.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd HH:mm:ss")));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text filters get a trailing % for prefix matching with LIKE, so branch_no "01"
                // matches "0101" and "01A". year_no and season_id below are compared for equality,
                // so they get no %.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Matched as a prefix of bi.branch_clsno, the class of the branch whose number
                // equals the first four characters of m.branch_no.
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return list;
        }

        /// <summary>
        /// Fills the {0} slot in the SQL text with the filter fragment through string.Format, so
        /// any literal brace added to the text must be doubled. Inside the query, day-summary rows
        /// are kept only when at least one movement quantity is nonzero, and are then grouped per
        /// item. The untaxed purchase amount divides by 1 + purchase_tax, so 113 with a tax of 0.13
        /// gives 100. sale_qnty is pos_qty − pos_ret_qty + pos_send_qty + so_qty.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Ratios: qty_less_percent = sale/(sale+stock) and qty_stock_percent = stock/sale.
            // With sale 30 and stock 70 these are 0.3 and about 2.33. A zero divisor yields 0.0
            // rather than a division error. Stock is summed per item across all branches in the
            // subquery, and the branch filters do not reach it. MAX just picks that one value,
            // which repeats on every joined day row. Cost uses quantity × cost_price when
            // item_sup_flag is 'A' or null, and amount × (1 − sup_rate) otherwise; profit is
            // sales less that cost.
            string sql = @"SELECT a.item_no,ii.item_name,ic.item_clsno,ic.item_clsname,ii.item_brand,ib.item_brandname,a.pi_qty,a.pi_amt,a.pi_amt_notax,
                    	ISNULL(a.sale_qnty,0) AS sale_qnty,
                    	ISNULL(a.sale_money,0) AS sale_money,
                    	ISNULL(a.sale_profit,0) AS sale_profit,
                    	ISNULL(a.tot_sale_cost,0) AS tot_sale_cost,
                    	ISNULL(a.stock_qty,0) AS stock_qty,
                    	ISNULL(a.cost_amt,0) AS stock_cost,
                    	ISNULL(a.stock_sale_amt,0) AS stock_sale_amt,	
                        ii.main_supcust,si.sup_name,ii.item_picture,
                    	ISNULL(ii.price,0) AS price,ISNULL(ii.sale_price,0)AS sale_price,
                    	CASE WHEN ISNULL(a.sale_qnty,0)+ISNULL(a.stock_qty,0)=0 THEN 0.0 ELSE ISNULL(a.sale_qnty,0)/(ISNULL(a.sale_qnty,0)+ISNULL(a.stock_qty,0)) END AS qty_less_percent,
                    	CASE WHEN (ISNULL(a.sale_money,0)+ISNULL(a.stock_sale_amt,0))=0 THEN 0.0 ELSE ISNULL(a.sale_money,0)/(ISNULL(a.sale_money,0)+ISNULL(a.stock_sale_amt,0)) END AS amt_less_percent,
                    	CASE WHEN ISNULL(a.sale_qnty,0)=0 THEN 0.0 ELSE ISNULL(a.stock_qty,0)/ISNULL(a.sale_qnty,0) END AS qty_stock_percent,
                    	CASE WHEN ISNULL(a.sale_money,0)=0 THEN 0.0 ELSE ISNULL(a.stock_sale_amt,0)/ISNULL(a.sale_money,0) END AS amt_stock_percent
                        FROM (
                    	SELECT info.item_no,
                            SUM(pi_qty) AS pi_qty,
                            SUM(pi_amt) AS pi_amt,
                            SUM(pi_amt/(1+info.purchase_tax)) AS pi_amt_notax,
                    		SUM(pos_qty - pos_ret_qty + pos_send_qty+so_qty) AS sale_qnty,
                    		SUM(pos_amt - pos_ret_amt+so_amt) AS sale_money,
                    		SUM(CASE ISNULL(m.item_sup_flag,'A') WHEN 'A' THEN pos_amt - pos_ret_amt+so_amt - (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * m.cost_price ELSE (pos_amt - pos_ret_amt+so_amt) - (pos_amt - pos_ret_amt+so_amt)*(1-info.sup_rate) END) AS sale_profit,
                    		SUM(CASE ISNULL(m.item_sup_flag,'A') WHEN 'A' THEN (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * m.cost_price ELSE (pos_amt - pos_ret_amt+so_amt)*(1-info.sup_rate) END) AS tot_sale_cost,
                    	    MAX(stock.stock_qty) AS stock_qty,MAX(stock.cost_amt) AS cost_amt,
                    	    MAX(stock.stock_qty*ISNULL(info.sale_price,0)) as stock_sale_amt
                    	FROM t_da_jxc_daysum m
                    	left join 
                    	(select sum(stock_qty) as stock_qty,sum(stock.cost_amt) as cost_amt,stock.item_no from t_im_branch_stock stock group by stock.item_no)as stock  
                    	 on  m.item_no=stock.item_no
                    	left join t_bd_item_info info on m.item_no=info.item_no
                        left join t_bd_branch_info bi ON  left(m.branch_no,4)=bi.branch_no
                    	WHERE (pos_qty <> 0 OR pos_ret_qty <> 0 OR pos_send_qty <> 0 OR pi_qty<>0 OR so_qty<>0) 
                    	AND m.oper_date BETWEEN CONVERT(CHAR(10),@beginDate,121) AND CONVERT(CHAR(10),@endDate,121)
                        {0}
                    	GROUP BY info.item_no
                        ) a 
                        INNER JOIN t_bd_item_info ii ON ii.item_no = a.item_no 
                        LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = ii.item_clsno
                        LEFT JOIN t_bd_item_brand ib ON ib.item_brand = ii.item_brand
                        LEFT JOIN t_bd_supcust_info si ON si.supcust_no=ii.main_supcust
                         ";
            // Builds the filter fragment for the subquery's WHERE, using its aliases m, info and
            // bi. Each test mirrors the one in GetParams for the same key.
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND m.branch_no LIKE @branch_no ");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND info.item_no LIKE @item_no ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND info.item_brand LIKE @item_brand ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND info.item_clsno LIKE @item_clsno ");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND info.main_supcust LIKE @supcust_no ");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (info.year_no = @year_no)");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (info.season_no = @season_id)");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sb.Append(" AND bi.branch_clsno LIKE @branch_area ");
            }
            // The granted branch text is spliced into the SQL as it stands rather than passed as a
            // parameter.
            string branchNoList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction, and neither does an operator at branch
            // 0000 who is not an area login.
            if (currentOperId != "1001")
            {
                // At a branch other than 0000, rows are limited by equality on the four-character
                // branch prefix. An empty grant list appends 1=2, which makes the query return no
                // rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNoList))
                    {
                        sb.AppendFormat(" AND left(m.branch_no,4)={0}", branchNoList);
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    // An area login at branch 0000 uses IN, so the grant text is treated as a
                    // list. An empty one again yields 1=2 and no rows.
                    if (isAreaLogin)//如果是区域经理登录，并且当前门店是总公司。
                    {
                        if (!string.IsNullOrEmpty(branchNoList))
                        {
                            sb.AppendFormat(" AND left(m.branch_no,4) IN({0})", branchNoList);
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }

                    }
                }
            }

            return string.Format(sql, sb.ToString());
        }

        /// <summary>
        /// Totals over the main query's result columns, named by their outer aliases (stock_cost,
        /// not the inner cost_amt). The ratio and price columns are not summed here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty,
                    SUM(pi_amt) AS pi_amt,
                    SUM(sale_qnty) AS sale_qnty,
                    SUM(sale_money) AS sale_money,
                    SUM(sale_profit) AS sale_profit,
                    SUM(tot_sale_cost) AS tot_sale_cost,
                    SUM(stock_qty) AS stock_qty,
                    SUM(stock_cost) AS stock_cost,
                    SUM(stock_sale_amt) AS stock_sale_amt,
                    SUM(pi_amt_notax) AS pi_amt_notax";
        }

        /// <summary>
        /// Sorts by the outer select's item_no column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return " item_no";
        }
    }
}
