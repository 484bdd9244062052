/*
 * Produces a per-receipt profit report from till sale lines in t_im_flow, costed with the daily
 * cost price from t_da_jxc_daysum and reduced by SHP and VIP payments found in t_rm_payflow.
 * GetSqlString fills the query from GetBranchSql with the clauses from PosSumWhere, and each
 * clause relies on a parameter that GetParams adds under the same key and non-blank test.
 * PosSumWhere is internal and also appends the branch and item grant text built by
 * RptProfitAnalysisBranchNoGroupAppService. GetSumSqlString totals the seven numeric columns of
 * the row query.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Profit summary of till sales per receipt (voucher_no), with totals of the summed SQL
    /// columns.
    /// </summary>
    public class RptProfitAnalysisPosSumNoGroupAppService : BaseReportAppService<RptProfitAnalysisPosSumDTO>
    {
        protected override string GetSumSqlString()
        {
            // The names must match the aliases in the row query, which keeps the mixed case
            // "profit_Amt" and "nolq_profit_Amt".
            const string sql = @"SUM(sale_amt) AS sale_amt,SUM(cost_amt) AS cost_amt,
                     SUM(profit_Amt) AS profit_Amt,SUM(lq_amt) AS lq_amt,SUM(vip_amt) AS vip_amt,SUM(nolq_sale_amt) AS nolq_sale_amt,
                     SUM(nolq_profit_Amt) AS nolq_profit_Amt   ";

            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                var branch_no = conditions["branch_no"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@branch_no", branch_no));
            }

            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // sale_way gets no '%' because PosSumWhere compares it with = against the item
                // flag.
                var sale_way = conditions["sale_way"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@sale_way", sale_way));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // branch_clsno is passed without "%", unlike branch_no and year_no, so it has to
                // match exactly if used with LIKE.
                var branch_clsno = conditions["branch_clsno"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@branch_clsno", branch_clsno));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                var year_no = conditions["year_no"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@year_no", year_no));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is matched exactly, since PosSumWhere compares it with =.
                var season_id = conditions["season_id"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@season_id", season_id));
            }

            return parms;
        }

        protected override string GetDefaultSort()
        {
            // Sorting by branch_no keeps each branch's receipts together.
            return "branch_no";
        }

        /// <summary>
        /// 行查询：按小票汇总 t_im_flow 的前台销售（GetBranchSql）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // PosSumWhere's clauses land between the trans_no test and GROUP BY, so they filter
            // individual sale lines before receipt totals are formed.
            return string.Format(GetBranchSql(), PosSumWhere(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// 条件（以 AND 开头，参数同 GetParams）加门店与商品授权；分组的同名报表也用它
        /// </summary>
        internal string PosSumWhere(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_im_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // Example: sale_way 'A' matches items whose item_sup_flag is 'A' or null; any
                // other value matches only that exact flag.
                sb.Append(" AND ((t_bd_item_info.item_sup_flag IS NULL AND 'A'=@sale_way) OR t_bd_item_info.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing class into '', which a non-empty @branch_clsno never
                // matches, so branches without a class drop out.
                sb.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Matches by prefix because GetParams appends '%' to year_no.
                sb.Append(" AND (t_bd_item_info.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND (t_bd_item_info.season_no = @season_id)");
            }
            // A new RptProfitAnalysisBranchNoGroupAppService is created on each call only to reuse
            // its GrantWhere, which receives the t_im_flow branch column and the item table name.
            sb.Append(new RptProfitAnalysisBranchNoGroupAppService().GrantWhere("t_im_flow.branch_no", "t_bd_item_info", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
            // May be empty, in which case only the trans_no 'PT' or 'LP' test limits the sale
            // lines.
            return sb.ToString();
        }

        /// <summary>
        /// One row per receipt; cost comes from the daily summary of the four-character branch
        /// prefix on the same calendar day, so a sale line with no summary row for that day is left
        /// out by the inner join.
        /// </summary>
        private string GetBranchSql()
        {
            // Refund lines (sale_way 'B') are negated in both sales and cost. profit_Amt gives
            // zero for lines with sup_sale_way 'C' and no sup_ly_rate, but nolq_profit_Amt does
            // not, so the two can differ. Example: sales 100, cost 60, SHP 10, VIP 5 gives
            // nolq_sale_amt 85 and nolq_profit_Amt 25.
            const string sql =
             @"SELECT 
t_im_flow.branch_no,    
t_bd_branch_info.branch_name, 
voucher_no, oper_id, 
sale_amt = sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end),
cost_amt = sum(case when sale_way = 'B' then -real_qty else real_qty end * daysum.cost_price ), 
SUM (CASE 
WHEN ISNULL(t_im_flow.sup_ly_rate,0)=0 AND t_im_flow.sup_sale_way='C' THEN 0
WHEN sale_way='B'  THEN -sheet_amt-(-real_qty*daysum.cost_price)
ELSE (sheet_amt-(real_qty*daysum.cost_price) ) END
) AS profit_Amt,
t_im_flow.memo as memo,	
(select isnull(sum(pay_amount),0) from t_rm_payflow where pay_way = 'SHP' and t_im_flow.voucher_no = t_rm_payflow.flow_no) as lq_amt,
(select isnull(sum(pay_amount),0) from t_rm_payflow where pay_way = 'VIP' and t_im_flow.voucher_no = t_rm_payflow.flow_no) as vip_amt,
sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end)-
(SELECT isnull(sum(pay_amount),0) from t_rm_payflow where (pay_way = 'SHP' or pay_way = 'VIP') and t_im_flow.voucher_no = t_rm_payflow.flow_no)
AS nolq_sale_amt,	
sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end)-
sum(case  sale_way WHEN 'B' THEN -real_qty else real_qty END*daysum.cost_price)-
(SELECT isnull(sum(pay_amount),0) from t_rm_payflow where (pay_way = 'SHP' or  pay_way = 'VIP') and t_im_flow.voucher_no = t_rm_payflow.flow_no)
AS nolq_profit_Amt         
FROM t_im_flow with(nolock)
INNER JOIN t_da_jxc_daysum as daysum with(nolock) ON daysum.item_no = t_im_flow.item_no AND daysum.branch_no = LEFT (t_im_flow.branch_no, 4) AND daysum.oper_date = CONVERT(char(10), t_im_flow.oper_date, 120)
INNER JOIN t_bd_branch_info with(nolock) ON t_im_flow.branch_no = t_bd_branch_info.branch_no
INNER JOIN t_bd_item_info with(nolock) ON t_im_flow.item_no = t_bd_item_info.item_no 
WHERE (t_im_flow.trans_no = 'PT' OR t_im_flow.trans_no = 'LP')  
{0}                    
GROUP BY t_im_flow.branch_no,
t_bd_branch_info.branch_name,
t_im_flow.voucher_no,
t_im_flow.oper_id,
t_im_flow.memo
";
            // The cost join compares daysum.oper_date with the sale date rendered as yyyy-mm-dd
            // text by style 120, and uses only the first four characters of the branch number.
            // lq_amt and vip_amt are correlated subqueries summing t_rm_payflow rows whose flow_no
            // equals the receipt's voucher_no, giving 0 when there are none. Because memo is in
            // GROUP BY, lines of one receipt with different memo values form separate rows, and
            // each such row subtracts the whole receipt's SHP and VIP payments.
            return sql;
        }

    }
}
