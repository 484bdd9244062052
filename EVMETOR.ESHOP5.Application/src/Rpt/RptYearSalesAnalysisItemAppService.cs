/*
 * Builds the SQL and parameters for a yearly sales analysis report over the daily item summary
 * table joined to item master data. It has two views: one row per item per year, and one row per
 * year. In each service, GetSqlString appends a filter clause for each condition key that is
 * present and non-blank, and GetParams adds the matching SqlParameter under the same test, so the
 * two methods must change together. Text filters become prefix LIKE matches. A grid-column
 * controller adds the cost and sales-amount columns according to the operator's price rights.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt {
    /// <summary>
    /// Per-item, per-year report service, with year_no as the grouping field and SQL-side totals
    /// for its numeric columns.
    /// </summary>
    public class RptYearSalesAnalysisItemAppService: BaseGroupReportAppService<RptYearSalesAnalysisItemDTO> {
        /// <summary>
        /// year_no is the only group-by field, so a group row combines every item within the same
        /// year value.
        /// </summary>
        protected override List<string> GetGroupByFields() {
            return new List<string>() { "year_no"};
        }

        /// <summary>
        /// No order-by fields beyond those the base class already uses.
        /// </summary>
        protected override List<string> GetOrderByFields() {
            return new List<string>();
        }

        /// <summary>
        /// profit_rate is recomputed from the summed amounts rather than summed itself. Two rows
        /// with profit 10 and 30, each on sales of 100, give 40/200 = 0.2, whereas adding their
        /// rates would give 0.4. The iif returns 0 when total sales are zero, to avoid division by
        /// zero.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary() {
            return new Dictionary<string, SumExpression>() {
                { "avg_profit_amt", new SumExpression("SUM(avg_profit_amt)")},
                { "avg_cost_amt", new SumExpression("SUM(avg_cost_amt)")},
                { "sale_qty", new SumExpression("SUM(sale_qty)")},
                { "sale_amt", new SumExpression("SUM(sale_amt)")},
                { "profit_rate", new SumExpression(SumType.Iif,"iif(SUM(sale_amt)=0,0,SUM(avg_profit_amt)/SUM(sale_amt))")}
            };
        }

        /// <summary>
        /// The inner query totals daily rows per item and year. The outer query derives profit_rate
        /// per row and attaches the class name.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            StringBuilder strSql = new StringBuilder();
            // sale_qty adds pos_send_qty to order and POS quantities net of returns, while
            // sale_amt has no matching send amount. The INNER JOIN drops summary rows whose item
            // has no item_info row. The outer LEFT JOIN keeps items whose class is missing,
            // leaving item_clsname null.
            strSql.Append(@"SELECT t.item_no, t.item_subno, t.item_name, t.item_clsno, t.year_no,
t.avg_profit_amt, t.avg_cost_amt, t.sale_qty, t.sale_amt,
c.item_clsname,
CASE WHEN t.sale_amt = 0.00 THEN 0.00 ELSE t.avg_profit_amt / t.sale_amt END AS profit_rate
FROM (
SELECT a.item_no, b.item_subno, b.item_name, b.item_clsno, b.year_no,
SUM(a.avg_profit_amt) AS avg_profit_amt,
SUM(a.avg_cost_amt) AS avg_cost_amt,
SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS sale_qty,
SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS sale_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

            // w holds the keyword for the next clause: WHERE for the first filter appended and AND
            // after that. Each fragment ends with a space, so the next fragment or the GROUP BY
            // stays separated.
            string w = "WHERE";
            // A filter applies only when its key exists and its value is non-empty after trimming.
            // GetParams uses this same test, so every @name placed in the SQL has a parameter.
            if (conditions.ContainsKey("beginDate") &&
               !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                // Both date bounds are inclusive (>= and <=). The values are passed as the trimmed
                // strings from the conditions.
                strSql.AppendFormat("{0} a.oper_date >= @beginDate ", w);
                w = "AND";
            }
            if (conditions.ContainsKey("endDate") &&
               !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} a.oper_date <= @endDate ", w);
                w = "AND";
            }
            // GetParams appends "%", so this is a prefix match: branch "01" also matches "0101"
            // and "012".
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} a.branch_no LIKE @branch_no ", w);
                w = "AND";
            }
            // Only the per-item report filters on item_no. The per-year service has no such
            // clause.
            if (conditions.ContainsKey("item_no") &&
                !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} a.item_no LIKE @item_no ", w);
                w = "AND";
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} b.item_clsno LIKE @item_clsno ", w);
                w = "AND";
            }
            // The supplier filter compares against the item's main_supcust column, not against a
            // column of the daily summary.
            if (conditions.ContainsKey("supp_no") &&
                !string.IsNullOrEmpty(conditions["supp_no"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} b.main_supcust LIKE @supp_no ", w);
                w = "AND";
            }

            // year_no is also a prefix match, so a value of 1 would match 1, 10 and 12.
            if (conditions.ContainsKey("year_no") &&
                !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} b.year_no LIKE @year_no ", w);
                w = "AND";
            }
            // The GROUP BY lists every non-aggregated column of the inner SELECT, as SQL Server
            // requires. A column added there must be added here too.
            strSql.Append(@"GROUP BY a.item_no, b.item_subno, b.item_name, b.item_clsno, b.year_no
) t
LEFT JOIN t_bd_item_cls c WITH(NOLOCK) ON t.item_clsno = c.item_clsno");
            return strSql.ToString();
        }

        /// <summary>
        /// The totals expression recomputes profit_rate as total profit over total sales, with 0
        /// when total sales are zero, like the iif in GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString() {
            return @"SUM(avg_profit_amt) AS avg_profit_amt,
SUM(avg_cost_amt) AS avg_cost_amt,
SUM(sale_qty) AS sale_qty,
SUM(sale_amt) AS sale_amt,
CASE WHEN SUM(sale_amt) = 0 THEN 0 ELSE SUM(avg_profit_amt) / SUM(sale_amt) END AS profit_rate";
        }

        /// <summary>
        /// The default order is by year, then by item number within each year.
        /// </summary>
        protected override string GetDefaultSort() {
            return "year_no,item_no";
        }

        /// <summary>
        /// Mirrors the tests in GetSqlString, one parameter per applied filter. The dates are
        /// passed trimmed without a wildcard. The text filters get a trailing "%" for their LIKE
        /// clauses.
        /// </summary>
        protected override List<SqlParameter> GetParams(global::System.Collections.Generic.Dictionary<string, global::Newtonsoft.Json.Linq.JToken> conditions, DateTime? time) {
            global::System.Collections.Generic.List<global::System.Data.SqlClient.SqlParameter> paramList = new global::System.Collections.Generic.List<global::System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supp_no") &&
                !string.IsNullOrEmpty(conditions["supp_no"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@supp_no", conditions["supp_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") &&
                !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }

    /// <summary>
    /// Row shape shared by both report services. The property names match the column aliases the
    /// queries return, and the year view leaves the item fields unset.
    /// </summary>
    public class RptYearSalesAnalysisItemDTO: BaseReportDTO {
        public string year_no { get; set; }
        public string item_clsname{ get; set; }
        public string item_no{ get; set; }
        public string item_subno{ get; set; }
        public string item_name{ get; set; }
        public decimal avg_profit_amt{ get; set; }
        public decimal profit_rate{ get; set; }
        public decimal avg_cost_amt{ get; set; }
        public decimal sale_qty{ get; set; }
        public decimal sale_amt{ get; set; }
    }
    public class RptYearSalesAnalysisItemGridColumnsCtrl : BaseGridColumnCtrl {
        /// <summary>
        /// After the base processing, adds the cost column (orderIndex 7) and the sales-amount
        /// column (orderIndex 9) according to price rights. cols must be non-empty at this point,
        /// because both columns copy flag from cols[0].
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols) {
            base.DealColumnsWithOperRights(operId, cols);
            // Right-aligned, amount-formatted, visible and printable column for avg_cost_amt,
            // copying the grid flag of the existing columns.
            var col1 = new t_sys_grid_column_setting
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
            // Same settings for sale_amt, placed two positions after the cost column.
            var col2 = new t_sys_grid_column_setting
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
            OperGrantService service = new OperGrantService();
            List<PriceGrantType> priceRights = service.GetPriceRights(operId);
            // All grants both columns. Otherwise Two grants only the cost column and Three only
            // the sales amount, and an operator with neither gets no added column.
            if (priceRights.Contains(PriceGrantType.All)) {
                cols.Add(col1);
                cols.Add(col2);
            } else {
                if (priceRights.Contains(PriceGrantType.Two)) {
                    cols.Add(col1);
                }
                if (priceRights.Contains(PriceGrantType.Three)) {
                    cols.Add(col2);
                }
            }
        }
    }

    /// <summary>
    /// Per-year report service on the plain report base, with no grouping fields or sum dictionary.
    /// It uses the same daily totals without item columns or the class join.
    /// </summary>
    public class RptYearSalesAnalysisYearAppService
        : BaseReportAppService<RptYearSalesAnalysisItemDTO> {
        protected override string GetSqlString(
            global::System.Collections.Generic.Dictionary<string, global::Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo) {
            StringBuilder strSql = new StringBuilder();
            // The same aggregation as the per-item query, but grouped only by year. profit_rate is
            // again derived from the yearly sums.
            strSql.Append(@"SELECT t.year_no,
t.avg_profit_amt, t.avg_cost_amt, t.sale_qty, t.sale_amt,
CASE WHEN t.sale_amt = 0.00 THEN 0.00 ELSE t.avg_profit_amt / t.sale_amt END AS profit_rate
FROM (
SELECT b.year_no,
SUM(a.avg_profit_amt) AS avg_profit_amt,
SUM(a.avg_cost_amt) AS avg_cost_amt,
SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS sale_qty,
SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS sale_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

            // The filter clauses follow the per-item query, minus item_no. The WHERE/AND handling
            // is the same.
            string w = "WHERE";
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} a.oper_date >= @beginDate ", w);
                w = "AND";
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} a.oper_date <= @endDate ", w);
                w = "AND";
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} a.branch_no LIKE @branch_no ", w);
                w = "AND";
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} b.item_clsno LIKE @item_clsno ", w);
                w = "AND";
            }
            if (conditions.ContainsKey("supp_no") &&
                !string.IsNullOrEmpty(conditions["supp_no"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} b.main_supcust LIKE @supp_no ", w);
                w = "AND";
            }
            if (conditions.ContainsKey("year_no") &&
                !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())) {
                strSql.AppendFormat("{0} b.year_no LIKE @year_no ", w);
                w = "AND";
            }
            // Closes the derived table as t. The trailing space keeps any text the base class
            // appends separate.
            strSql.Append(@"GROUP BY b.year_no) t ");
            return strSql.ToString();
        }

        /// <summary>
        /// Totals over the yearly rows, with profit_rate again taken from the sums and guarded
        /// against zero sales.
        /// </summary>
        protected override string GetSumSqlString() {
            return @"SUM(avg_profit_amt) AS avg_profit_amt,
SUM(avg_cost_amt) AS avg_cost_amt,
SUM(sale_qty) AS sale_qty,
SUM(sale_amt) AS sale_amt,
CASE WHEN SUM(sale_amt) = 0 THEN 0 ELSE SUM(avg_profit_amt) / SUM(sale_amt) END AS profit_rate";
        }

        /// <summary>
        /// Rows are ordered by year only, since year is the only key here.
        /// </summary>
        protected override string GetDefaultSort() {
            return "year_no";
        }

        protected override List<SqlParameter> GetParams(global::System.Collections.Generic.Dictionary<string, global::Newtonsoft.Json.Linq.JToken> conditions, DateTime? time) {
            global::System.Collections.Generic.List<global::System.Data.SqlClient.SqlParameter> paramList = new global::System.Collections.Generic.List<global::System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supp_no") &&
                !string.IsNullOrEmpty(conditions["supp_no"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@supp_no", conditions["supp_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") &&
                !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())) {
                paramList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            return paramList;
        }
    }
}
