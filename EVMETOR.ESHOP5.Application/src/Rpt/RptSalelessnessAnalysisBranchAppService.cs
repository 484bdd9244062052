/*
 * Builds a per-branch sell-through report from SQL Server. Daily item movement rows in the chosen
 * date range are summed per branch and item, then joined to current stock (stock branch numbers
 * are rolled up to their first four characters) and to branch sale prices. The result is summed
 * again per branch, and four ratio columns are added. GetSqlString and GetParams test the same
 * condition keys, so each @name written into the SQL text has a matching SqlParameter, and the two
 * methods must change together. GetSumSqlString and GetDefaultSort refer to columns of that
 * result.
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
    public class RptSalelessnessAnalysisBranchAppService : BaseReportAppService<RptSalelessnessAnalysisBranchDTO>
    {
        /// <summary>
        /// Returns the finished query text. {0} takes where1, which filters branch rows in the
        /// outer query, and {1} takes where2, which narrows the daily rows before they are summed.
        /// Stock is attached only to items that have daily rows in the range, so stock of items
        /// with no movement is not counted. The INNER JOIN on four-character branch numbers drops
        /// any summed branch that has no branch_info row of that length.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The innermost level keeps daily rows with a nonzero purchase, sale, return, send or
            // so quantity, and sale_qnty subtracts returns. A null item_sup_flag counts as 'A',
            // where profit is sale_money minus quantity times cost_price, e.g. 100 - 4*20 = 20.
            // Any other flag takes sale_money*sup_rate as profit and the rest as cost, e.g.
            // 100*0.15 = 15 and 100*0.85 = 85. pi_amt_notax divides by 1 + purchase_tax, so 113 at
            // 0.13 gives 100. Items with no price or stock row add nothing to stock_sale_amt,
            // because SUM skips the null products.
            string sql = @"SELECT 
a.branch_no,bi.branch_name,a.pi_qty,a.pi_amt,a.pi_amt_notax,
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
FROM (
SELECT d.branch_no,
SUM(stock_qty) AS stock_qty,
SUM(cost_amt) AS stock_cost,
SUM(stock.stock_qty * bl.sale_price) AS stock_sale_amt,
SUM(pi_amt) as pi_amt,
SUM(pi_qty) as pi_qty,
SUM(pi_amt_notax) AS pi_amt_notax,
SUM(sale_qnty) AS sale_qnty,
SUM(sale_money) AS sale_money,
SUM(sale_profit) AS sale_profit,
SUM(tot_sale_cost)AS tot_sale_cost
FROM (
    SELECT d.branch_no, d.item_no,
    SUM(pi_qty) AS pi_qty,
    SUM(pi_amt) AS pi_amt,
    SUM(pi_amt/(1+info.purchase_tax)) AS pi_amt_notax,
    SUM(pos_qty - pos_ret_qty + pos_send_qty+so_qty) AS sale_qnty,
    SUM(pos_amt - pos_ret_amt+so_amt) AS sale_money,
    SUM(CASE ISNULL(d.item_sup_flag,'A') WHEN 'A' THEN pos_amt - pos_ret_amt+so_amt - (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * d.cost_price ELSE (pos_amt - pos_ret_amt+so_amt)*info.sup_rate END) AS sale_profit,
    SUM(CASE ISNULL(d.item_sup_flag,'A') WHEN 'A' THEN (pos_qty - pos_ret_qty + pos_send_qty+so_qty) * d.cost_price ELSE (pos_amt - pos_ret_amt+so_amt)*(1-info.sup_rate) END) AS tot_sale_cost
    FROM t_da_jxc_daysum d 
    LEFT JOIN t_bd_item_info info ON d.item_no = info.item_no
    WHERE (pos_qty <> 0 OR pos_ret_qty <> 0 OR pos_send_qty <> 0 OR pi_qty<>0 OR so_qty<>0)
    AND d.oper_date BETWEEN CONVERT(CHAR(10),@beginDate,121) AND CONVERT(CHAR(10),@endDate,121)
    {1}
    GROUP BY d.branch_no, d.item_no
) AS d
LEFT JOIN (
    SELECT sum(stock_qty) as stock_qty, sum(cost_amt) as cost_amt,
    LEFT(branch_no,4) as branch_no, item_no
    FROM t_im_branch_stock
    GROUP BY LEFT(branch_no,4), item_no
) AS stock ON d.branch_no = stock.branch_no AND d.item_no = stock.item_no 
LEFT JOIN t_pc_branch_price bl ON bl.branch_no = d.branch_no AND bl.item_no = d.item_no
GROUP BY d.branch_no
) AS a
INNER JOIN t_bd_branch_info bi ON a.branch_no = bi.branch_no AND LEN(bi.branch_no)=4
LEFT JOIN t_bd_branch_area ba on ba.branch_clsno = bi.branch_clsno
{0} ";

            // where1 may use the outer aliases a and bi. where2 sits inside the daily subquery,
            // where only d and info are in scope, so each clause must go into the builder whose
            // aliases it uses.
            StringBuilder where1 = new StringBuilder();
            StringBuilder where2 = new StringBuilder();
            // "1=1" lets every later clause start with AND. where2 starts empty because it
            // continues the subquery's existing WHERE.
            where1.Append(" WHERE 1=1 ");
            // A filter is added only when its key is present and not blank after trimming, and
            // GetParams adds the parameter under the same test. The branch filter goes into both
            // levels: it trims daily rows early and the branch list outside.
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
            // The area is matched against the branch's class number, and only in the outer query,
            // where bi is joined.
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
            // Season uses "=" rather than LIKE, and its parameter carries no trailing "%".
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                where2.Append(" AND  (info.season_no = @season_id)");
            }
            var branches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // A caller with id "1001" gets no branch restriction. Otherwise, a current branch
            // other than "0000" must equal the granted value. With "0000", an area login is
            // limited to the IN list and any other login is not restricted. When a restriction
            // applies but the granted string is empty, " AND 1=2" returns no rows instead of all
            // branches.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branches))
                    {
                        // The granted string is formatted straight into the SQL text and compared
                        // with the first four characters of the summed branch number.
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
                            where1.AppendFormat(" AND left(a.branch_no,4) IN({0})", branches);
                        }
                        else
                        {
                            where1.Append(" AND 1=2");
                        }
                    }
                }
            }
            // The template holds no braces besides {0} and {1}; a literal brace added later would
            // have to be doubled, or string.Format throws a FormatException.
            return string.Format(sql, where1.ToString(), where2.ToString());
        }

        /// <summary>
        /// Lists only the additive columns as SUM expressions; the ratio and name columns are left
        /// out. Each alias equals a column name produced by GetSqlString, so renaming a column
        /// there needs the same change here.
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

        /// <summary>
        /// The outer query returns one row per branch number, so this key orders the rows fully.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParams = new List<SqlParameter>();
            DateTime beginDate, endDate;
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
            // Only the date part is sent for the start, so any time of day in the condition is
            // dropped.
            lstParams.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    // An end date of today or later is replaced by time when the caller passes
                    // one; any other end date becomes 23:59:59 of that day. The SQL keeps only the
                    // first ten characters of @endDate through CONVERT(CHAR(10), ..., 121), so
                    // only the resulting date decides the last day included.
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
            // The appended "%" turns each value into a prefix match, e.g. "01" matches every
            // branch number that starts with "01".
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
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return lstParams;
        }
    }

    /// <summary>
    /// Property names equal the column aliases of GetSqlString's result. qty_less_percent is
    /// sale_qnty/(sale_qnty+stock_qty), e.g. 30/(30+70) = 0.3, and amt_less_percent does the same
    /// with sale_money and stock_sale_amt. qty_stock_percent is stock_qty/sale_qnty, e.g. 70/30 ≈
    /// 2.33, and amt_stock_percent does the same with money. A zero divisor yields 0.0.
    /// </summary>
    public class RptSalelessnessAnalysisBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// branch_no
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// branch_name
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// item_no
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// item_name
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// item_clsno
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// item_clsname
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// item_brand
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// item_brandname
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// pi_qty
        /// </summary>
        public decimal? pi_qty { get; set; }
        /// <summary>
        /// pi_amt
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// price
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// sale_price
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// sale_qnty
        /// </summary>
        public decimal? sale_qnty { get; set; }
        /// <summary>
        /// sale_money
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// sale_profit
        /// </summary>
        public decimal? sale_profit { get; set; }
        /// <summary>
        /// tot_sale_cost
        /// </summary>
        public decimal? tot_sale_cost { get; set; }
        /// <summary>
        /// stock_qty
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// stock_cost
        /// </summary>
        public decimal? stock_cost { get; set; }
        /// <summary>
        /// stock_sale_amt
        /// </summary>
        public decimal? stock_sale_amt { get; set; }
        /// <summary>
        /// pi_amt_notax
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
        /// main_supcust
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// pro_code1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// pro_code2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// pro_code3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// pro_code4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// pro_code5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// pro_code6
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// pro_code7
        /// </summary>
        public string pro_code7 { get; set; }
        /// <summary>
        /// pro_code8
        /// </summary>
        public string pro_code8 { get; set; }
        /// <summary>
        /// pro_code9
        /// </summary>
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
