/*
 * Builds the per-branch, per-item-class unsold-goods report. GetParams turns the JSON query
 * conditions into SQL parameters, and GetSqlString builds the matching query text, so both must
 * test the same condition keys or the SQL would reference an undeclared parameter. The query sums
 * daily sales, returns and purchases per branch and item within the date range, attaches stock
 * rolled up to four-character branch codes, regroups by branch and class, and derives sell-through
 * and stock-to-sales ratios. The operator's branch rights are appended to the outer filter.
 * GetSumSqlString and GetDefaultSort supply total columns and an ordering that fit the query's
 * grouping.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    ///按品类滞销分析
    /// </summary>
    public class RptSalelessnessAnalysisClassAppService : BaseReportAppService<RptSalelessnessAnalysisClassDTO>
    {
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> prams = new List<SqlParameter>();

            // Open-ended defaults keep the date range usable when a bound is missing or empty.
            // Both date parameters are always added because the query always references them.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //处理查询条件：开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    beginDate = (DateTime)date;
                }
            }
            prams.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            //处理查询条件：截止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    // When the requested end day is today or later and the caller passed a
                    // database time, that time becomes the end, so a query spanning midnight uses
                    // the database clock. Otherwise the end is the chosen day plus 23:59:59: day D
                    // becomes D 23:59:59.
                    if (DateTime.Compare((DateTime)date, DateTime.Now.Date) >= 0 && time != null)//跨天查询时使用库中时间
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            // The time part is formatted here, but the SQL applies CONVERT(CHAR(10), ..., 121) to
            // both bounds and keeps only the yyyy-MM-dd part, so oper_date is compared by day.
            prams.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd HH:mm:ss")));

            //处理查询条件：门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text filters get a trailing % for prefix matching with LIKE. For example,
                // branch_no 00 matches 0001 and 0002.
                prams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }

            //处理查询条件：品号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //处理查询条件：品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //处理查询条件：品类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //处理查询条件：门店区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //处理查询条件：供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季度
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is the only condition without a trailing %, because the query compares it
                // with = rather than LIKE.
                prams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return prams;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The innermost level sums t_da_jxc_daysum per branch and item over rows with any
            // movement, so items with no movement in the range contribute no stock either. Profit
            // and cost depend on item_sup_flag, with null read as 'A'. For 'A', amount 100,
            // quantity 10 and cost_price 6 give profit 40 and cost 60; otherwise sup_rate 0.2
            // gives profit 20 and cost 80. Ratios fall back to 0 on a zero denominator: sales 30
            // with stock 70 give qty_less_percent 0.3 and qty_stock_percent 70/30.
            string dataSql = @"
            select 
            a.branch_no,bi.branch_name,ic.item_clsno,ic.item_clsname,a.pi_qty,a.pi_amt,a.pi_amt_notax,
	            ISNULL(a.sale_qnty,0) AS sale_qnty,
	            ISNULL(a.sale_money,0) AS sale_money,
	            ISNULL(a.sale_profit,0) AS sale_profit,
	            ISNULL(a.tot_sale_cost,0) AS tot_sale_cost,
	            ISNULL(a.stock_qty,0) AS stock_qty,
	            ISNULL(a.stock_cost,0) AS stock_cost,
	            ISNULL(a.stock_sale_amt,0) AS stock_sale_amt,
	            bi.branch_clsno,
	            ba.branch_clsname,
	            CASE WHEN ISNULL(a.sale_qnty,0)+ISNULL(a.stock_qty,0)=0 THEN 0.0 ELSE ISNULL(a.sale_qnty,0)/(ISNULL(a.sale_qnty,0)+ISNULL(a.stock_qty,0)) END AS qty_less_percent,
	            CASE WHEN (ISNULL(a.sale_money,0)+ISNULL(a.stock_sale_amt,0))=0 THEN 0.0 ELSE ISNULL(a.sale_money,0)/(ISNULL(a.sale_money,0)+ISNULL(a.stock_sale_amt,0)) END AS amt_less_percent,
	            CASE WHEN ISNULL(a.sale_qnty,0)=0 THEN 0.0 ELSE ISNULL(a.stock_qty,0)/ISNULL(a.sale_qnty,0) END AS qty_stock_percent,
	            CASE WHEN ISNULL(a.sale_money,0)=0 THEN 0.0 ELSE ISNULL(a.stock_sale_amt,0)/ISNULL(a.sale_money,0) END AS amt_stock_percent
             from (
            select SUM(stock_qty) AS stock_qty,sum(cost_amt) AS stock_cost,sum(stock.stock_qty * bl.sale_price) AS stock_sale_amt,d.branch_no,info.item_clsno,
            SUM(pi_amt) as pi_amt,
            SUM(pi_qty) as pi_qty,
            SUM(pi_amt_notax) AS pi_amt_notax,
            SUM(sale_qnty) AS sale_qnty,
            SUM(sale_money) AS sale_money,
            SUM(sale_profit) AS sale_profit,
            SUM(tot_sale_cost)AS tot_sale_cost
             from(
            select d.branch_no,d.item_no,
            SUM(pi_qty) AS pi_qty,
                    SUM(pi_amt) AS pi_amt,
                    SUM(pi_amt/(1+info.purchase_tax)) AS pi_amt_notax,
		            SUM(pos_qty - pos_ret_qty + pos_send_qty+so_qty) AS sale_qnty,
		            SUM(pos_amt - pos_ret_amt+so_amt) AS sale_money,
		            SUM(CASE ISNULL(d.item_sup_flag,'A') WHEN 'A' THEN pos_amt - pos_ret_amt+so_amt - (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * d.cost_price ELSE (pos_amt - pos_ret_amt+so_amt)*info.sup_rate END) AS sale_profit,
		            SUM(CASE ISNULL(d.item_sup_flag,'A') WHEN 'A' THEN (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * d.cost_price ELSE (pos_amt - pos_ret_amt+so_amt)*(1-info.sup_rate) END) AS tot_sale_cost
            from t_da_jxc_daysum d 
            left join t_bd_item_info info on d.item_no=info.item_no
            WHERE (pos_qty <> 0 OR pos_ret_qty <> 0 OR pos_send_qty <> 0 OR pi_qty<>0 OR so_qty<>0) AND d.oper_date BETWEEN CONVERT(CHAR(10),@beginDate,121) AND CONVERT(CHAR(10),@endDate,121)
            {1}
            group by d.branch_no,d.item_no)as d
            left join (select sum(stock_qty) as stock_qty,sum(stock.cost_amt) as cost_amt,LEFT(stock.branch_no,4) as branch_no,stock.item_no from t_im_branch_stock stock group by LEFT(stock.branch_no,4),stock.item_no)as stock   on d.branch_no=stock.branch_no and d.item_no=stock.item_no
            left join t_bd_item_info info on d.item_no=info.item_no
            LEFT JOIN t_pc_branch_price bl ON bl.branch_no=d.branch_no AND bl.item_no = d.item_no
            group by info.item_clsno,d.branch_no
            )a
            INNER JOIN t_bd_branch_info bi ON a.branch_no = bi.branch_no  AND LEN(bi.branch_no)=4
            LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = a.item_clsno
            left join t_bd_branch_area ba on ba.branch_clsno = bi.branch_clsno
            {0} ";

            // mainWhere fills {0} on the outer result, which only keeps branches with
            // four-character codes. subWhere fills {1} inside the innermost subquery, where item
            // filters act before rows are summed by class. string.Format inserts both at the end,
            // so the SQL text must hold no other braces.
            StringBuilder mainWhere = new StringBuilder();
            StringBuilder subWhere = new StringBuilder();

            // 1=1 lets every later condition start with AND whether or not any came before it.
            mainWhere.Append(" WHERE 1=1 ");


            //处理查询条件：门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch is filtered at both levels with the same parameter, which GetParams adds
                // under the identical condition.
                mainWhere.Append(" AND bi.branch_no LIKE @branch_no ");
                subWhere.Append(" AND d.branch_no LIKE @branch_no ");
            }


            //处理查询条件：品号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                subWhere.Append(" AND info.item_no LIKE @item_no ");
            }


            //处理查询条件：品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                subWhere.Append(" AND info.item_brand LIKE @item_brand ");
            }

            //处理查询条件：品类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                subWhere.Append(" AND info.item_clsno LIKE @item_clsno ");
            }

            //处理查询条件：门店区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Area is matched against bi.branch_clsno, the same column used to join
                // t_bd_branch_area.
                mainWhere.Append(" AND bi.branch_clsno LIKE @branch_area ");
            }
            //处理查询条件：供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                subWhere.Append(" AND info.main_supcust LIKE @supcust_no ");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                subWhere.Append(" AND  (info.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Exact match, consistent with the @season_id value that GetParams adds without a
                // trailing %.
                subWhere.Append(" AND  (info.season_no = @season_id)");
            }

            //处理登录说包含的门店
            string branchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001, and headquarters logins that are not area logins, get no branch
            // restriction. Every other case either restricts to the granted branches or, when none
            // are granted, adds 1=2 so the report returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchs))
                    {
                        mainWhere.AppendFormat(" AND left(a.branch_no,4)={0}", branchs);
                    }
                    else
                    {
                        mainWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总部登录
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(branchs))
                        {
                            mainWhere.AppendFormat(" AND left(a.branch_no,4) IN({0})", branchs);
                        }
                        else
                        {
                            mainWhere.Append(" AND 1=2");
                        }
                    }
                }
            }


            return string.Format(dataSql, mainWhere.ToString(), subWhere.ToString());
        }

        /// <summary>
        /// Totals cover the summed amount and quantity columns. The four ratio columns are not
        /// listed here.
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
        /// Sorting by branch and then class follows the query's grouping keys, so each branch's
        /// classes stay together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,item_clsno";
        }
    }
}
