/*
 * Builds a season sales report: it totals daily sales summary rows per item, attaches class and
 * season names, and has its base class group the result by season name. GetSqlString and GetParams
 * read the same condition keys under the same non-blank test. Each filter that adds a placeholder
 * to the SQL must also add a parameter of that name, or the query fails. GetSumDictionary and
 * GetSumSqlString both total the amount columns and recompute the profit rate from those totals. A
 * grid column control then adds cost and sales amount columns according to the operator's price
 * rights.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSeasonSalesAnalysisItemAppService : BaseGroupReportAppService<RptSeasonSalesAnalysisItemDTO>
    {
        /// <summary>
        /// Groups are keyed by season_name, the joined name rather than season_no, so seasons that
        /// share a name fall into one group.
        /// </summary>
        protected override List<String> GetGroupByFields()
        {
            return new List<string>() { "season_name" };
        }

        protected override List<string> GetOrderByFields()
        {
            return new List<string>() { };
        }

        /// <summary>
        /// profit_rate is recomputed from the summed columns, not summed itself. Rows of 10/100 and
        /// 50/100 give 60/200 = 0.3, not 0.6, and a zero sale_amt total gives 0 instead of a
        /// division by zero.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                { "avg_profit_amt", new SumExpression("SUM(avg_profit_amt)") },
                { "avg_cost_amt", new SumExpression("SUM(avg_cost_amt)") },
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)")},
                { "profit_rate" , new SumExpression(SumType.补零, "iif(SUM(sale_amt)=0,0,SUM(avg_profit_amt)/SUM(sale_amt))")}
            };
        }

        protected override String GetSqlString(Dictionary<String, JToken> conditions
            , String currentOperId, String currentBranchNo, String currentBranchTradeType
            , Boolean isAreaLogin, String currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();

            // The inner query totals each item's daily rows. sale_qty adds so_qty, pos_qty and
            // pos_send_qty and subtracts pos_ret_qty. sale_amt adds so_amt and pos_amt and
            // subtracts pos_ret_amt, with no send amount term.
            sb.Append(
@"SELECT t.item_no, t.item_subno, t.item_name, t.item_clsno, t.season_no,
t.avg_profit_amt, t.avg_cost_amt, t.sale_qty, t.sale_amt,
c.item_clsname, d.season_name,
CASE WHEN t.sale_amt = 0.00 THEN 0.00 ELSE t.avg_profit_amt / t.sale_amt END AS profit_rate
FROM (
SELECT a.item_no, b.item_subno, b.item_name, b.item_clsno, b.season_no,
SUM(a.avg_profit_amt) AS avg_profit_amt,
SUM(a.avg_cost_amt) AS avg_cost_amt,
SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS sale_qty,
SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS sale_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            // prefix starts as WHERE and becomes AND after the first filter, so any subset of
            // filters yields valid SQL. With no filters, the inner query reads every row.
            String prefix = "WHERE";
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                sb.AppendFormat("{0} a.oper_date >= @beginDate ", prefix);
                prefix = "AND";
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                sb.AppendFormat("{0} a.oper_date <= @endDate ", prefix);
                prefix = "AND";
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                sb.AppendFormat("{0} a.branch_no LIKE @branch_no ", prefix);
                prefix = "AND";
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                sb.AppendFormat("{0} a.item_no LIKE @item_no ", prefix);
                prefix = "AND";
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                sb.AppendFormat("{0} b.item_clsno LIKE @item_clsno ", prefix);
                prefix = "AND";
            }
            // Supplier filtering uses the supp_no key and matches it against the item's
            // main_supcust.
            if (conditions.ContainsKey("supp_no") && !String.IsNullOrEmpty(conditions["supp_no"].ToObject<String>().Trim()))
            {
                sb.AppendFormat("{0} b.main_supcust LIKE @supp_no ", prefix);
                prefix = "AND";
            }

            // The joins to class and season names come after grouping and are LEFT joins, so a
            // missing class or season leaves the names null rather than dropping the item.
            sb.Append(
@"GROUP BY a.item_no, b.item_subno, b.item_name, b.item_clsno, b.season_no
) t
LEFT JOIN t_bd_item_cls c WITH(NOLOCK) ON t.item_clsno = c.item_clsno
LEFT JOIN t_bd_season_code d WITH(NOLOCK) ON t.season_no = d.season_id
");

            // Reset because the outer query needs its own WHERE. This filter tests the already
            // summed sale_qty, so an item whose sales and returns cancel out to zero is removed.
            prefix = "WHERE";
            if (conditions.ContainsKey("is_nozerosale") && conditions["is_nozerosale"].ToObject<bool>())
            {
                sb.AppendFormat("{0} t.sale_qty <> 0 ", prefix);
                prefix = "AND";
            }

            return sb.ToString();
        }

        protected override string GetSumSqlString()
        {
            // Same totals as the sum dictionary, written as SQL CASE; a zero total sale_amt gives
            // a rate of 0.
            return @"SUM(avg_profit_amt) AS avg_profit_amt,
SUM(avg_cost_amt) AS avg_cost_amt,
SUM(sale_qty) AS sale_qty,
SUM(sale_amt) AS sale_amt,
CASE WHEN SUM(sale_amt) = 0 THEN 0 ELSE SUM(avg_profit_amt) / SUM(sale_amt) END AS profit_rate";
        }

        /// <summary>
        /// 默认的排序字段
        /// </summary>
        /// <returns></returns>
        protected override String GetDefaultSort()
        {
            // Sorts by season and then by item, so the rows of one season stay together.
            return "season_no,item_no";
        }

        /// <summary>
        /// The dates go in as the trimmed text received. The other filters get a trailing '%' for
        /// LIKE prefix matching, so item_no 'K12' matches both 'K12' and 'K1203'.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("beginDate", conditions["beginDate"].ToObject<String>().Trim()));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("endDate", conditions["endDate"].ToObject<String>().Trim()));
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("supp_no") && !String.IsNullOrEmpty(conditions["supp_no"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("supp_no", conditions["supp_no"].ToObject<String>().Trim() + "%"));
            return parameters;
        }
    }

    public class RptSeasonSalesAnalysisItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 季节编号
        /// </summary>
        public String season_no { get; set; }
        /// <summary>
        /// 季节名称
        /// </summary>
        public String season_name { get; set; }

        /// <summary>
        /// 品类名称
        /// </summary>
        public String item_clsname { get; set; }

        public String item_no { get; set; }

        public String item_subno { get; set; }

        public String item_name { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public Decimal avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public Decimal profit_rate { get; set; }

        /// <summary>
        /// 成本
        /// </summary>
        public Decimal avg_cost_amt { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public Decimal sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public Decimal sale_amt { get; set; }
    }

    public class RptSeasonSalesAnalysisItemGridColumnsCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Runs the base processing first and then appends up to two amount columns. cols must
        /// still be non-empty at that point, because the new columns copy flag from cols[0].
        /// </summary>
        public override void DealColumnsWithOperRights(String operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            t_sys_grid_column_setting avgCostAmtCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
				title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // costCol holds the sale_amt column at orderIndex 9, after the cost column at 7.
            t_sys_grid_column_setting costCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            var operGrantService = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
            var priceGrant = operGrantService.GetPriceRights(operId);

            // Rights 全部 add both columns and stop. Otherwise 成本 adds the cost column and 售价 adds
            // the sales amount column, each on its own; with neither right, no column is added.
            if (priceGrant.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.全部))
            {
                cols.Add(avgCostAmtCol);
                cols.Add(costCol);
                return;
            }

            if (priceGrant.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.成本))
                cols.Add(avgCostAmtCol);
            if (priceGrant.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.售价))
                cols.Add(costCol);
        }
    }
}
