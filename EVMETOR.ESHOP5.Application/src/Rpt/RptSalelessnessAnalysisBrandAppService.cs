/*
 * Builds a sell-through report with one row per branch and item brand. Daily item movement in the
 * date range is summed per branch and item, then joined to stock rolled up by the first four
 * characters of the stock branch number and to branch sale prices. The result is regrouped by
 * branch and the brand taken from item info, and ratio columns are added. GetParams produces the
 * parameters that GetSqlString's text refers to, under the same condition tests. GetSumSqlString
 * and GetDefaultSort name columns of that result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalelessnessAnalysisBrandAppService : BaseReportAppService<RptSalelessnessAnalysisBrandDTO>
    {
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParams = new List<SqlParameter>();
            DateTime beginDate, endDate;
            // These far-past and far-future values apply when a date condition is absent, blank,
            // or converts to a null DateTime?.
            beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }
            }
            // Formatted as "yyyy-MM-dd", so the start carries no time of day.
            lstParams.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    // When the requested end is today or later and time is given, time becomes the
                    // end; otherwise the end is pushed to 23:59:59 of the requested day. In either
                    // case the query compares only the first ten characters after
                    // CONVERT(CHAR(10), ..., 121).
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            lstParams.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd HH:mm:ss")));
            // The trailing "%" makes each LIKE a prefix match, so a brand value of "A1" also
            // matches "A10".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            // Season is sent as the bare trimmed value because the SQL compares season_no for
            // equality.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return lstParams;
        }

        /// <summary>
        /// Fills {0} with the outer filter over the a and bi aliases, and {1} with extra AND
        /// clauses inside the daily subquery. Branch and area filters thus act on branch rows,
        /// while item, brand, class, supplier, year and season filters cut daily rows before
        /// summing. Only branch numbers four characters long with a branch_info row survive the
        /// INNER JOIN.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Item info is joined twice: inside the daily subquery for the tax, rate and filter
            // columns, and again after it to get item_brand for grouping. Items with no info row
            // fall into a null-brand group per branch, and a brand missing from t_bd_item_brand
            // leaves item_brandname null. For a non-'A' flag, profit is money -
            // money*(1-sup_rate), e.g. 100 - 100*0.85 = 15. Stock is joined per item before the
            // brand grouping, so only items with movement in the range add stock.
            string sql = @"
select 
a.branch_no,bi.branch_name,ic.item_brand,ic.item_brandname,a.pi_qty,a.pi_amt,a.pi_amt_notax,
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
select SUM(stock_qty) AS stock_qty,sum(cost_amt) AS stock_cost,sum(stock.stock_qty * bl.sale_price) AS stock_sale_amt,d.branch_no,info.item_brand,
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
		SUM(CASE ISNULL(d.item_sup_flag,'A') WHEN 'A' THEN pos_amt - pos_ret_amt+so_amt - (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * d.cost_price ELSE (pos_amt - pos_ret_amt+so_amt) - (pos_amt - pos_ret_amt+so_amt)*(1-info.sup_rate) END) AS sale_profit,
		SUM(CASE ISNULL(d.item_sup_flag,'A') WHEN 'A' THEN (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * d.cost_price ELSE (pos_amt - pos_ret_amt+so_amt)*(1-info.sup_rate) END) AS tot_sale_cost
from t_da_jxc_daysum d 
left join t_bd_item_info info on d.item_no=info.item_no
WHERE (pos_qty <> 0 OR pos_ret_qty <> 0 OR pos_send_qty <> 0 OR pi_qty<>0 OR so_qty<>0) AND d.oper_date BETWEEN CONVERT(CHAR(10),@beginDate,121) AND CONVERT(CHAR(10),@endDate,121)
{1}
group by d.branch_no,d.item_no)as d
left join (select sum(stock_qty) as stock_qty,sum(stock.cost_amt) as cost_amt,LEFT(stock.branch_no,4) as branch_no,stock.item_no from t_im_branch_stock stock group by LEFT(stock.branch_no,4),stock.item_no)as stock   on d.branch_no=stock.branch_no and d.item_no=stock.item_no
left join t_bd_item_info info on d.item_no=info.item_no
LEFT JOIN t_pc_branch_price bl ON bl.branch_no=d.branch_no AND bl.item_no = d.item_no
group by info.item_brand,d.branch_no
)a
INNER JOIN t_bd_branch_info bi ON a.branch_no = bi.branch_no  AND LEN(bi.branch_no)=4
LEFT JOIN t_bd_item_brand ic ON ic.item_brand = a.item_brand
left join t_bd_branch_area ba on ba.branch_clsno = bi.branch_clsno
{0}";

            // where1 belongs to the outer query and where2 to the daily subquery, so a clause must
            // use only aliases visible at its level.
            StringBuilder where1 = new StringBuilder();
            StringBuilder where2 = new StringBuilder();
            // "1=1" lets every condition begin with AND; where2 needs no such start because the
            // subquery already has a WHERE.
            where1.Append(" WHERE 1=1 ");
            // The branch filter is written into both builders, so daily rows and outer branch rows
            // are cut by the same prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where1.Append(" AND bi.branch_no LIKE @branch_no ");
                where2.Append(" AND d.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where2.Append(" AND info.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where2.Append(" AND info.item_brand LIKE @item_brand ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where2.Append(" AND info.item_clsno LIKE @item_clsno ");
            }
            // The area filter uses bi, which is joined only outside, so it goes into where1.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                where1.Append(" AND bi.branch_clsno LIKE @branch_area ");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                where2.Append(" AND info.main_supcust LIKE @supcust_no ");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                where2.Append(" AND  (info.year_no like @year_no)");
            }
            // This clause uses "="; GetParams sends its value without "%" to match.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                where2.Append(" AND  (info.season_no = @season_id)");
            }
            var branches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The id "1001" skips branch restriction entirely. For other callers, a current branch
            // other than "0000" restricts to the granted value, and "0000" restricts only area
            // logins, to an IN list. An empty granted string in either case adds " AND 1=2", so
            // the query returns nothing.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branches))
                    {
                        // The granted string becomes part of the SQL text and is compared with the
                        // first four characters of the grouped branch number.
                        where1.AppendFormat(" AND left(a.branch_no,4)={0}", branches);
                    }
                    else
                    {
                        where1.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(branches))
                        {
                            // Here the granted string is placed inside IN(...) as the list body.
                            where1.AppendFormat(" AND left(a.branch_no,4) IN({0})", branches);
                        }
                        else
                        {
                            where1.Append(" AND 1=2");
                        }
                    }
                }
            }
            // string.Format treats any brace as a placeholder, so the template must keep literal
            // braces doubled or have none.
            return string.Format(sql, where1.ToString(), where2.ToString());
        }

        /// <summary>
        /// Sums only the additive numeric columns, named by the aliases GetSqlString returns; the
        /// ratio columns are not included.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSql = @"SUM(pi_qty) AS pi_qty,
                    SUM(pi_amt) AS pi_amt,
                    SUM(sale_qnty) AS sale_qnty,
                    SUM(sale_money) AS sale_money,
                    SUM(sale_profit) AS sale_profit,
                    SUM(tot_sale_cost) AS tot_sale_cost,
                    SUM(stock_qty) AS stock_qty,
                    SUM(stock_cost) AS stock_cost,
                    SUM(stock_sale_amt) AS stock_sale_amt,
                    SUM(pi_amt_notax) AS pi_amt_notax";
            return sumSql;
        }

        protected override string GetDefaultSort()
        {
            // Orders by branch, then brand, matching the outer GROUP BY keys.
            return "branch_no, item_brand";
        }
    }

    /// <summary>
    /// Property names follow the column aliases of GetSqlString's result. The ratio properties come
    /// from the outer SELECT's CASE expressions, which give 0.0 whenever the divisor is zero, e.g.
    /// a brand with no sales gets qty_stock_percent 0.0 whatever its stock.
    /// </summary>
    public class RptSalelessnessAnalysisBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 大类编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 大类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? pi_qty { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// 采购价
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qnty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal? sale_profit { get; set; }
        /// <summary>
        /// 总销售成本
        /// </summary>
        public decimal? tot_sale_cost { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 库存成本
        /// </summary>
        public decimal? stock_cost { get; set; }
        /// <summary>
        /// 库存销售额
        /// </summary>
        public decimal? stock_sale_amt { get; set; }
        /// <summary>
        /// 采购额（不含税）
        /// </summary>
        public decimal? pi_amt_notax { get; set; }
        /// <summary>
        /// 门店区域编号
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 门店区域名称
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string pro_code7 { get; set; }
        public string pro_code8 { get; set; }
        public string pro_code9 { get; set; }
        /// <summary>
        /// qty_less_percent
        /// </summary>
        public decimal? qty_less_percent { get; set; }
        /// <summary>
        /// amt_less_percent
        /// </summary>
        public decimal? amt_less_percent { get; set; }
        /// <summary>
        /// qty_stock_percent
        /// </summary>
        public decimal? qty_stock_percent { get; set; }
        /// <summary>
        /// amt_stock_percent
        /// </summary>
        public decimal? amt_stock_percent { get; set; }

        /// <summary>
        /// 条码列表
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色编码
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 尺寸编码
        /// </summary>
        public string size_id { get; set; }
    }
}
