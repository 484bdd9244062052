/*
 * Builds a sell-through report for each branch and item. GetParams turns the JSON filter
 * conditions into SQL parameters, and GetSqlString returns a query whose placeholders use those
 * same names, so both methods must test each key the same way. The query sums daily movement rows
 * for the date range and attaches current stock rolled up to four-character branch codes. From
 * these it derives profit, cost and four ratios. GetSumSqlString and GetDefaultSort give the
 * totals and the default ordering.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalelessnessAnalysisAppService : BaseReportAppService<RptSalelessnessAnalysisDTO>
    {
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time=null)
        {
            List<SqlParameter> lstParms = new List<SqlParameter>();

            // These defaults span the whole range, so a missing, blank or unparsable bound leaves
            // that side open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate =new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? datetemp = conditions["beginDate"].ToObject<DateTime?>();
                if (datetemp.HasValue)
                {
                    beginDate = datetemp.Value;
                }
            }
            // Only the day part is sent, as yyyy-MM-dd text.
            lstParms.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? datetemp = conditions["endDate"].ToObject<DateTime?>();
                if (datetemp.HasValue)
                {
                    // An end date of today or later is replaced by the caller's time when one is
                    // given. An earlier end, or a null time, becomes 23:59:59 of that day.
                    if(DateTime.Compare(datetemp.Value, DateTime.Now.Date)>=0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = datetemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    
                }
            }
            // The query wraps this in CONVERT(CHAR(10), ..., 121), which keeps only the first ten
            // characters (yyyy-MM-dd). The time part therefore does not narrow the oper_date test.
            lstParms.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd HH:mm:ss")));

            // The trailing % makes the LIKE a prefix match: a branch_no of 01 becomes 01% and
            // matches 0101 or 0199.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("year_no")&&!string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()+"%"));
            }

            if(conditions.ContainsKey("season_id")&&!string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No % here, because the query compares season with = rather than LIKE.
                lstParms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return lstParms;
        }

        /// <summary>
        /// The {1} slot sits inside the grouped subquery and filters raw daily rows through aliases
        /// m and info. The {0} slot follows the outer joins and filters grouped rows through a and
        /// bi. currentBranchTradeType is not used.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // Stock is summed per four-character branch prefix and item, then repeats on every
            // daily row, so MAX takes it once instead of adding it per day. For flag A (or null),
            // profit is money minus quantity times cost_price: money 100, qty 2, cost 30 give
            // profit 40 and cost 60. Otherwise profit is money times sup_rate, so 0.2 gives 20 and
            // 80. Each ratio is 0.0 on a zero divisor; sales 30 with stock 70 give
            // qty_less_percent 0.3 and qty_stock_percent about 2.33.
            string sqlString = @"
SELECT a.branch_no,bi.branch_name,a.item_no,ii.item_name,ic.item_clsno,ic.item_clsname,ii.item_brand,ib.item_brandname,a.pi_qty,a.pi_amt,a.pi_amt_notax,
	ISNULL(a.sale_qnty,0) AS sale_qnty,
	ISNULL(a.sale_money,0) AS sale_money,
	ISNULL(a.sale_profit,0) AS sale_profit,
	ISNULL(a.tot_sale_cost,0) AS tot_sale_cost,
	ISNULL(a.stock_qty,0) AS stock_qty,
	ISNULL(a.cost_amt,0) AS stock_cost,
	ISNULL(a.stock_sale_amt,0) AS stock_sale_amt,
	bi.branch_clsno,
	ba.branch_clsname,
    ii.main_supcust,si.sup_name,ii.item_picture,
	ISNULL(bl.price,ii.price) AS price,ISNULL(bl.sale_price,ii.sale_price)AS sale_price,
	CASE WHEN ISNULL(a.sale_qnty,0)+ISNULL(a.stock_qty,0)=0 THEN 0.0 ELSE ISNULL(a.sale_qnty,0)/(ISNULL(a.sale_qnty,0)+ISNULL(a.stock_qty,0)) END AS qty_less_percent,
	CASE WHEN (ISNULL(a.sale_money,0)+ISNULL(a.stock_sale_amt,0))=0 THEN 0.0 ELSE ISNULL(a.sale_money,0)/(ISNULL(a.sale_money,0)+ISNULL(a.stock_sale_amt,0)) END AS amt_less_percent,
	CASE WHEN ISNULL(a.sale_qnty,0)=0 THEN 0.0 ELSE ISNULL(a.stock_qty,0)/ISNULL(a.sale_qnty,0) END AS qty_stock_percent,
	CASE WHEN ISNULL(a.sale_money,0)=0 THEN 0.0 ELSE ISNULL(a.stock_sale_amt,0)/ISNULL(a.sale_money,0) END AS amt_stock_percent
FROM (
	SELECT m.branch_no,info.item_no,
        SUM(pi_qty) AS pi_qty,
        SUM(pi_amt) AS pi_amt,
        SUM(pi_amt/(1+info.purchase_tax)) AS pi_amt_notax,
		SUM(pos_qty - pos_ret_qty + pos_send_qty+so_qty) AS sale_qnty,
		SUM(pos_amt - pos_ret_amt+so_amt) AS sale_money,
		SUM(CASE ISNULL(m.item_sup_flag,'A') WHEN 'A' THEN pos_amt - pos_ret_amt+so_amt - (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * m.cost_price ELSE (pos_amt - pos_ret_amt+so_amt)*info.sup_rate END) AS sale_profit,
		SUM(CASE ISNULL(m.item_sup_flag,'A') WHEN 'A' THEN (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * m.cost_price ELSE (pos_amt - pos_ret_amt+so_amt)*(1-info.sup_rate) END) AS tot_sale_cost,
	    MAX(stock.stock_qty) AS stock_qty,MAX(stock.cost_amt) AS cost_amt,MAX(stock.stock_qty*ISNULL(bl.sale_price,info.sale_price)) as stock_sale_amt
	FROM t_da_jxc_daysum m
	left join (select sum(stock_qty) as stock_qty,sum(stock.cost_amt) as cost_amt,LEFT(stock.branch_no,4) as branch_no,stock.item_no from t_im_branch_stock stock group by LEFT(stock.branch_no,4),stock.item_no)as stock   on m.branch_no=stock.branch_no and m.item_no=stock.item_no
	left join t_bd_item_info info on m.item_no=info.item_no
	LEFT JOIN t_pc_branch_price bl ON bl.branch_no=m.branch_no AND bl.item_no = info.item_no
	WHERE (pos_qty <> 0 OR pos_ret_qty <> 0 OR pos_send_qty <> 0 OR pi_qty<>0 OR so_qty<>0) AND m.oper_date BETWEEN CONVERT(CHAR(10),@beginDate,121) AND CONVERT(CHAR(10),@endDate,121)
    {1}
	GROUP BY m.branch_no,info.item_no
) a 
INNER JOIN t_bd_branch_info bi ON a.branch_no = bi.branch_no  AND LEN(bi.branch_no)=4
INNER JOIN t_bd_item_info ii ON ii.item_no = a.item_no 
LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = ii.item_clsno
LEFT JOIN t_bd_item_brand ib ON ib.item_brand = ii.item_brand
LEFT JOIN t_pc_branch_price bl ON bl.branch_no=bi.branch_no AND bl.item_no = ii.item_no
LEFT JOIN t_bd_branch_area ba ON ba.branch_clsno=bi.branch_clsno
LEFT JOIN t_bd_supcust_info si ON si.supcust_no=ii.main_supcust
 {0} ";

            // sbWhere0 fills {0} and sbWhere1 fills {1}. Only sbWhere0 gets WHERE 1=1, because the
            // inner query already has a WHERE and every fragment opens with AND.
            StringBuilder sbWhere0 = new StringBuilder();
            StringBuilder sbWhere1 = new StringBuilder();
            sbWhere0.Append(" WHERE 1=1 ");
            //报表输入条件
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch is filtered on both levels; the inner copy drops rows before
                // grouping.
                sbWhere0.Append(" AND bi.branch_no LIKE @branch_no ");
                sbWhere1.Append(" AND m.branch_no LIKE @branch_no ");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND info.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND info.item_brand LIKE @item_brand ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND info.item_clsno LIKE @item_clsno ");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Branch area is matched against bi.branch_clsno on the outer level, since bi is
                // joined only there.
                sbWhere0.Append(" AND bi.branch_clsno LIKE @branch_area ");
            }
          
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND info.main_supcust LIKE @supcust_no ");
            }
            if(conditions.ContainsKey("year_no")&&!string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND  (info.year_no like @year_no)");
            }
            if(conditions.ContainsKey("season_id")&&!string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND  (info.season_no = @season_id)");
            }

            //权限判断
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no limit. Other operators on a branch other than "0000" are
            // limited by equality to the granted branch. On "0000", the granted list applies only
            // when isAreaLogin is set; otherwise no limit is added.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere0.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranch);
                    }
                    else
                    {
                        // With nothing granted, 1=2 makes the result empty instead of
                        // unrestricted.
                        sbWhere0.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            sbWhere0.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranch);
                        }
                        else
                        {
                            sbWhere0.Append(" AND 1=2");
                        }
                    }
                }
            }

            // The SQL text holds no other braces, so string.Format only fills the two slots.
            return string.Format(sqlString, sbWhere0, sbWhere1);
        }



        /// <summary>
        /// Totals use the output column names, such as stock_cost rather than the inner cost_amt.
        /// Prices and the ratio columns are not totalled.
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
        /// Orders by the two grouping keys.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no, item_no";
        }
    }
}
