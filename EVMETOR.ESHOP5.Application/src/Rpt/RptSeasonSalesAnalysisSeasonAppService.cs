/*
 * Builds the SQL text and parameters for the season sales analysis report. GetSqlString sums daily
 * purchase-sale-stock rows per item season in an inner query, applying optional date, branch,
 * class and supplier filters. An outer query then adds the season name, a profit rate and an
 * optional non-zero-sales filter. GetParams must create a parameter for exactly the same
 * conditions, because every @name written into the SQL needs a value. GetSumSqlString supplies the
 * totals-row columns over the same output fields, and GetDefaultSort orders rows by season.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售季节分析表
    /// </summary>
    public class RptSeasonSalesAnalysisSeasonAppService : BaseReportAppService<RptSeasonSalesAnalysisItemDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT t.season_no,");
            sb.Append("t.avg_profit_amt, t.avg_cost_amt, t.sale_qty, t.sale_amt,");
            sb.Append("d.season_name,");
            // The rate is computed per season and guarded against zero sales. For example, profit
            // 30 on sales 120 gives 0.25, and sales of 0.00 give 0.00 instead of a division error.
            sb.Append("CASE WHEN t.sale_amt = 0.00 THEN 0.00 ELSE t.avg_profit_amt / t.sale_amt END AS profit_rate");
            sb.Append(" FROM (");
            sb.Append("SELECT b.season_no,");
            sb.Append("SUM(a.avg_profit_amt) AS avg_profit_amt,");
            sb.Append("SUM(a.avg_cost_amt) AS avg_cost_amt,");
            // Sale quantity counts POS send quantity, but the amount on the next line has no
            // matching send term. For example, so 10 + pos 5 − ret 2 + send 1 gives 14.
            sb.Append("SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS sale_qty,");
            sb.Append("SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS sale_amt");
            sb.Append(" FROM t_da_jxc_daysum a WITH(NOLOCK)");
            sb.Append(" INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n");

            // The first condition that applies writes WHERE and each later one writes AND. Every
            // fragment ends with a space so GROUP BY can follow directly.
            string where = "WHERE";

            // A condition applies only when its key exists and its trimmed value is non-empty.
            // GetParams repeats this exact test.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.AppendFormat("{0} a.oper_date >= @beginDate ", where);
                where = "AND";
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.AppendFormat("{0} a.oper_date <= @endDate ", where);
                where = "AND";
            }

            // The parameter gets a trailing % in GetParams, so this is a prefix match: "01"
            // matches branches "01" and "0105".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.AppendFormat("{0} a.branch_no LIKE @branch_no ", where);
                where = "AND";
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.AppendFormat("{0} b.item_clsno LIKE @item_clsno ", where);
                where = "AND";
            }

            if (conditions.ContainsKey("supp_no") && !string.IsNullOrEmpty(conditions["supp_no"].ToObject<string>().Trim()))
            {
                sb.AppendFormat("{0} b.main_supcust LIKE @supp_no ", where);
                where = "AND";
            }

            // Grouping by the item's season makes one inner row per season_no, including items
            // with no season code.
            sb.Append("GROUP BY b.season_no");
            sb.Append("\r\n ) t");
            // A LEFT JOIN keeps seasons with no matching code row, leaving season_name null.
            sb.Append("\r\n LEFT JOIN t_bd_season_code d WITH(NOLOCK) ON t.season_no = d.season_id\r\n");

            where = "WHERE";

            // The filter tests the grouped sale quantity, so a season whose sales and returns
            // cancel out to zero is dropped as well.
            if (conditions.ContainsKey("is_nozerosale") && conditions["is_nozerosale"].ToObject<bool>())
            {
                sb.AppendFormat("{0} t.sale_qty <> 0 ", where);
                where = "AND";
            }

            return sb.ToString();
        }

        protected override string GetSumSqlString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SUM(avg_profit_amt) AS avg_profit_amt,");
            sb.Append("SUM(avg_cost_amt) AS avg_cost_amt,");
            sb.Append("SUM(sale_qty) AS sale_qty,");
            sb.Append("SUM(sale_amt) AS sale_amt,");
            // The total rate comes from summed totals, not by adding per-season rates. For
            // example, 10/100 and 30/100 give 40/200 = 0.2.
            sb.Append("CASE WHEN SUM(sale_amt) = 0 THEN 0 ELSE SUM(avg_profit_amt) / SUM(sale_amt) END AS profit_rate");
            return sb.ToString();
        }

        protected override string GetDefaultSort()
        {
            // The sort column must be one the outer query returns.
            return "season_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();

            // Each check mirrors GetSqlString so the parameter set matches the placeholders in the
            // SQL.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are passed as trimmed strings, not converted values.
                listParams.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % turns the LIKE in the SQL into a prefix match; class and supplier
                // below work the same way.
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supp_no") && !string.IsNullOrEmpty(conditions["supp_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@supp_no", conditions["supp_no"].ToObject<string>().Trim() + "%"));
            }

            return listParams;
        }
    }
}
