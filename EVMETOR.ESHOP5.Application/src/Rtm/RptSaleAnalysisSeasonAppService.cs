/*
 * Builds the SQL for a season sales analysis report, giving per-branch, per-season sales totals
 * from t_rm_daysum joined to per-branch, per-season stock from t_im_branch_stock. GetSqlString
 * takes its filter text from GetSqlCondtions, which also applies branch permissions and clears
 * hasDataGrant when no branch remains. It then runs two queries for grand totals of net sales,
 * profit and stock cost, and writes those totals into the main query as divisors for share
 * columns. GetParams supplies the values for the @ placeholders that GetSqlCondtions writes, so
 * both must name the same parameters. GetSumSqlString and GetDefaultSort give the totals row and
 * the fallback sort.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 季节销售分析
    /// </summary>
    public class RptSaleAnalysisSeasonAppService : BaseReportAppService<RptSaleAnalysisSeasonDTO>
    {
        /// <summary>
        /// Returns the main report query; the two total queries are executed here as a side effect,
        /// before the text is returned.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The totals stay zero when there is no data grant or the total queries return
            // nothing, and zero totals turn the matching share columns into the constant 0.00.
            var saleAmt = 0.00M;
            var profitAmt = 0.00M;
            var stockAmt = 0.00M;
            var hasDataGrant = true;
            // Without the stock right the stock_qty column is emitted as the literal 0.00, while
            // stock_cost_amt is still returned.
            var hasQueryStockRight = GrantSrv.HasStockRight(currentOperId);
            // hasDataGrant is passed by ref and becomes false when the branch filters leave no
            // branch; the returned list is then empty.
            var sqlConditions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref hasDataGrant);

            var sql = new StringBuilder();

            //先获取销售额、毛利、库存额的总和
            if (hasDataGrant)
            {
                // Net sales are sale_amt minus ret_amt, and cost is (sale_qty + giv_qty - ret_qty)
                // * cost_price. For example, 1000 sold and 100 returned gives 900; quantities 10 +
                // 1 - 2 = 9 at cost 50 give 450, so the profit computed below is 450.
                sql.Append(@"SELECT SUM(a.sale_amt - a.ret_amt) AS sale_amt, SUM((a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS cost_amt
FROM t_rm_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                // The first condition gets WHERE and each later one AND; an empty condition list
                // leaves the query with no WHERE clause.
                var prefix = "WHERE";
                for (var i = 0; i < sqlConditions.Count; i++)
                {
                    sql.AppendFormat("{0} {1}{2}", prefix, sqlConditions[i], Environment.NewLine);
                    prefix = "AND";
                }

                // Every query here is sent the same full parameter list from GetParams.
                var dt = Repository.Database.SqlQueryForDatatable(sql.ToString(), CommandType.Text, GetParams(conditions).ToArray());
                try
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        saleAmt = dt.Rows[0]["sale_amt"].Get<decimal>();
                        profitAmt = saleAmt - dt.Rows[0]["cost_amt"].Get<decimal>();
                    }
                }
                finally
                {
                    // The table is disposed in finally, so it is released even if reading a value
                    // throws.
                    if (dt != null) dt.Dispose();
                }

                sql.Clear();
                // The stock total covers all current stock that matches the item and branch
                // filters, giving the divisor for stock_cost_per.
                sql.Append(@"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                prefix = "WHERE";
                for (var i = 0; i < sqlConditions.Count; i++)
                {
                    var condition = sqlConditions[i];
                    // The date range is dropped for stock, so the stock total reflects current
                    // stock whatever period is chosen.
                    if (condition.Contains("oper_date"))
                        continue;

                    sql.AppendFormat("{0} {1}{2}", prefix, condition, Environment.NewLine);
                    prefix = "AND";
                }

                // A missing row or a NULL sum leaves stockAmt at zero.
                var stockRes = Repository.Database.SqlQuery<decimal?>(sql.ToString(), GetParams(conditions).ToArray());
                var res = stockRes.FirstOrDefault();
                if (res != null)
                    stockAmt = res.Value;
            }

            sql.Clear();
            // profit_rate is per row: profit over net sales, and 0 when sales equal returns. For
            // example, profit 90 on sales 500 and returns 200 gives 90 / 300 = 0.3.
            sql.AppendFormat(@"SELECT a.branch_no, a.season_no AS season_id, a.sale_qty, a.sale_amt, a.ret_qty, a.ret_amt, a.giv_qty, a.giv_amt, a.sum_qty, a.sum_amt, a.profit_amt,
b.season_name, c.branch_name, c.branch_clsno, d.branch_clsname,
{0} AS stock_qty, ISNULL(e.stock_cost_amt, 0) AS stock_cost_amt,
CASE WHEN a.sale_amt <> a.ret_amt THEN a.profit_amt / (a.sale_amt - a.ret_amt) ELSE 0 END AS profit_rate", hasQueryStockRight ? "ISNULL(e.stock_qty, 0)" : "0.00");

            // Each total is written into the SQL as a literal with two decimals. For example, a
            // total of 900 and a row with net sales of 90 give sale_per = 0.1; a zero total
            // selects the constant branch instead.
            if (saleAmt != 0.00M)
            {
                sql.AppendFormat(", (a.sale_amt - a.ret_amt) / {0:F2} AS sale_per", saleAmt);
            }
            else
            {
                sql.Append(", 0.00 AS sale_per");
            }

            if (profitAmt != 0.00M)
            {
                sql.AppendFormat(", a.profit_amt / {0:F2} AS profit_per", profitAmt);
            }
            else
            {
                sql.Append(", 0.00 AS profit_per");
            }

            if (stockAmt != 0.00M)
            {
                sql.AppendFormat(", ISNULL(e.stock_cost_amt, 0) / {0:F2} AS stock_cost_per", stockAmt);
            }
            else
            {
                sql.Append(", 0.00 AS stock_cost_per");
            }

            // The inner query sums t_rm_daysum per branch and season; profit uses the same formula
            // as the profit total above, so the row profits add up to that total.
            sql.Append(@"
FROM (
  SELECT a.branch_no, b.season_no,
  SUM(a.sale_qty) AS sale_qty, SUM(a.sale_amt) AS sale_amt,
  SUM(a.ret_qty) AS ret_qty, SUM(a.ret_amt) AS ret_amt,
  SUM(a.giv_qty) AS giv_qty, SUM(a.giv_amt) AS giv_amt,
  SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS sum_qty,
  SUM(a.sale_amt - a.ret_amt) AS sum_amt,
  SUM(a.sale_amt - a.ret_amt - (a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS profit_amt
  FROM t_rm_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            // Without a data grant the always-false WHERE 1 = 2 keeps the query valid with its
            // full column list but returns no rows.
            if (hasDataGrant)
            {
                var prefix2 = "WHERE";
                for (var i = 0; i < sqlConditions.Count; i++)
                {
                    sql.AppendFormat("{0} {1}{2}", prefix2, sqlConditions[i], Environment.NewLine);
                    prefix2 = "AND";
                }
            }
            else
            {
                sql.Append("WHERE 1 = 2 ");
            }
            // The lookups are left joins, so a sales group with no matching season, branch or area
            // row still appears with NULL names. Stock is joined per branch and season, so stock
            // with no sales in the period never forms a row of its own.
            sql.Append(@"GROUP BY a.branch_no, b.season_no
) a
LEFT JOIN t_bd_season_code b WITH(NOLOCK) ON a.season_no = b.season_id
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
LEFT JOIN t_bd_branch_area d WITH(NOLOCK) ON c.branch_clsno = d.branch_clsno
LEFT JOIN (
  SELECT a.branch_no, b.season_no,
  SUM(a.stock_qty) AS stock_qty, SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt
  FROM t_im_branch_stock a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            if (hasDataGrant)
            {
                // This loop must filter the same way as the stock total query above, so the
                // per-row stock shares add up consistently against stockAmt.
                var prefix = "WHERE";
                // Walks every condition and skips only the date conditions, since stock has no
                // operation date.
                for (var i = 0; i < sqlConditions.Count; i++)
                {
                    var condition = sqlConditions[i];
                    if (condition.Contains("oper_date"))
                        continue;

                    sql.AppendFormat("{0} {1}{2}", prefix, condition, Environment.NewLine);
                    prefix = "AND";
                }
            }
            else
            {
                sql.Append("WHERE 1 = 2 ");
            }

            sql.Append(@"GROUP BY a.branch_no, b.season_no
) e ON a.branch_no = e.branch_no AND a.season_no = e.season_no
");

            // The filter goes on the outer query, so it tests the grouped sum_qty. It is added
            // only when zero_sale is present and not "1"; when the key is absent, zero-quantity
            // rows are kept.
            if (conditions.ContainsKey("zero_sale"))
            {
                var zero_sale = conditions["zero_sale"].ToString().Trim();
                if (zero_sale != "1")
                {
                    sql.Append("WHERE a.sum_qty <> 0");
                }
            }

            return sql.ToString();
        }

        /// <summary>
        /// Totals-row columns. profit_rate is recomputed from the summed amounts rather than summed
        /// per row. For example, rows at 0.5 on 100 and 0.1 on 300 give (50 + 30) / 400 = 0.2.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(ret_qty) AS ret_qty, SUM(ret_amt) AS ret_amt,
SUM(giv_qty) AS giv_qty, SUM(giv_amt) AS giv_amt,
SUM(profit_amt) AS profit_amt,
SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt,
SUM(sum_qty) AS sum_qty, SUM(sum_amt) AS sum_amt,
CASE WHEN SUM(sale_amt - ret_amt) <> 0 THEN SUM(profit_amt) / SUM(sale_amt - ret_amt) ELSE 0 END AS profit_rate";
        }

        /// <summary>
        /// 获取排序的字符串，如："id desc, name asc"。
        /// 当用户没有传递排序字段时，使用此属性提供排序依据，请覆盖此属性实现。
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Groups rows by branch class, then branch, then season when the caller gives no sort.
            return "branch_clsno, branch_no, season_id";
        }

        /// <summary>
        /// 获取查询参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            // Each condition key that is present and not blank after trimming becomes a parameter.
            // Prefix-matched fields get a trailing %, so branch_no "01" becomes "01%". Some keys
            // are renamed here: rm_counter becomes @counter_id, fabric_id becomes @fabric_no and
            // pricefea_id becomes @price_property; these names must match GetSqlCondtions.
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // combine_sta, counter, online_year, season, fabric, price feature and age values
                // are passed without %, because their conditions use = rather than LIKE.
                parameters.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // @item_clsno is added even when the stock_quey_many_sel setting makes
                // GetSqlCondtions use an inline IN list instead of this parameter; the same holds
                // for @item_brand.
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            FilterExactQueryFields(conditions, parameters);

            return parameters;
        }

        /// <summary>
        /// Turns the request conditions into SQL predicate strings, aliasing a for the fact table
        /// and b for t_bd_item_info, and narrows the branches by class, trade type and operator
        /// grants. Whenever a branch step leaves no branch, the method returns an empty list and
        /// sets hasDataGrant to false.
        /// </summary>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            // When the system value stock_quey_many_sel is "1", item class and brand match a
            // semicolon-separated list exactly instead of by prefix.
            var filterActStyleNo = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";
            // The branch table is loaded lazily and at most once, whichever branch filter needs it
            // first.
            List<t_bd_branch_info> branchList = null;
            var branchNos = new List<string>();

            var sqlConditions = new List<string>();
            if (conditions.ContainsKey("beginDate"))
            {
                var beginDate = conditions["beginDate"].ToString().Trim();
                DateTime date;
                if (beginDate.Length > 0 && DateTime.TryParse(beginDate, out date))
                {
                    // Both date bounds are inclusive and written inline as yyyy-MM-dd.
                    // GetSqlString finds them by the text oper_date and drops them from the stock
                    // queries.
                    sqlConditions.Add(string.Format("a.oper_date >= '{0:yyyy-MM-dd}'", date));
                }
            }

            if (conditions.ContainsKey("endDate"))
            {
                var endDate = conditions["endDate"].ToString().Trim();
                DateTime date;
                if (endDate.Length > 0 && DateTime.TryParse(endDate, out date))
                {
                    sqlConditions.Add(string.Format("a.oper_date <= '{0:yyyy-MM-dd}'", date));
                }
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.item_subno LIKE @item_subno");
            }

            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.combine_sta = @combine_sta");
            }

            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The counter filter matches branch prices by the first four characters of
                // branch_no, the same length GetBranchInfo keeps.
                sqlConditions.Add("EXISTS (SELECT 1 FROM t_pc_branch_price t1 WITH(NOLOCK) WHERE t1.branch_no = LEFT(a.branch_no, 4) AND t1.item_no = a.item_no AND t1.counter_id = @counter_id)");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.year_no LIKE @year_no");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.season_no = @season_id");
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // CONVERT style 23 gives yyyy-mm-dd, so online_year has to be a full date to
                // match.
                sqlConditions.Add("CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year");
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.fabric_no = @fabric_no");
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.price_property = @price_property");
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.age_id = @age_id");
            }

            if (conditions.ContainsKey("item_clsno"))
            {
                var itemClassNos = conditions["item_clsno"].ToString().Trim();
                if (itemClassNos.Length > 0)
                {
                    if (filterActStyleNo)
                    {
                        var temp = itemClassNos.Split(';');
                        // The input is split on ';' and single quotes are doubled. For example,
                        // A;B'C becomes 'A','B''C'.
                        itemClassNos = string.Join(",", temp.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlConditions.Add(string.Format("b.item_clsno IN ({0})", itemClassNos));
                    }
                    else
                    {
                        sqlConditions.Add("b.item_clsno LIKE @item_clsno");
                    }
                }
            }

            if (conditions.ContainsKey("item_brand"))
            {
                var itemBrands = conditions["item_brand"].ToString().Trim();
                if (itemBrands.Length > 0)
                {
                    if (filterActStyleNo)
                    {
                        var temp = itemBrands.Split(';');
                        itemBrands = string.Join(",", temp.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlConditions.Add(string.Format("b.item_brand IN ({0})", itemBrands));
                    }
                    else
                    {
                        sqlConditions.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }

            //branch_clsno与divOrganization不能同时有值
            //客户端字段查询的优先级最高

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // If exactFields names branch_clsno, the class must match exactly; otherwise
                // branches whose class starts with the value are taken.
                var exactList = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                    exactList = conditions["exactFields"].ToObject<List<string>>();

                if (branchList == null)
                    branchList = GetBranchInfo();

                var clsNo = conditions["branch_clsno"].ToString().Trim();
                var branches = new List<string>();
                if (exactList.Contains("branch_clsno"))
                    branches = branchList.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                else
                    branches = branchList.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();

                // A class that matches no branch ends the query with no data, rather than dropping
                // the filter.
                if (branches.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }

                branchNos.AddRange(branches);
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                if (branchList == null)
                    branchList = GetBranchInfo();

                var tradeType = conditions["divOrganizationType"].ToString().Trim();
                var branches = branchList.Where(b => b.trade_type == tradeType).Select(b => b.branch_no).ToList();

                if (branches.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }

                // When a class filter already ran, only branches that satisfy both the class and
                // the trade type are kept.
                if (branchNos.Count == 0)
                    branchNos = branches;
                else
                    branchNos = branchNos.Intersect(branches).ToList();

                if (branchNos.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
            }

            // A null grant list means no branch restriction; an empty list means the operator may
            // see no branch.
            var grantBranchs = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            if (grantBranchs != null)
            {
                if (grantBranchs.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }

                if (branchNos.Count == 0)
                    branchNos = grantBranchs;
                else
                    branchNos = branchNos.Intersect(grantBranchs).ToList();

                if (branchNos.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
            }

            // The branches become an IN list on the first four characters of branch_no, for
            // example LEFT(a.branch_no, 4) IN ('0101','0102'). With no branch filter and a null
            // grant list, no branch condition is added.
            if (branchNos.Count > 0)
            {
                var t = string.Join(",", branchNos.Select(b => string.Format("'{0}'", b)));
                sqlConditions.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", t));
            }

            return sqlConditions;
        }

        /// <summary>
        /// Loads branches whose code is four characters long, with trimmed class and trade type,
        /// and returns an empty list when the query gives no rows.
        /// </summary>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            var result = new List<t_bd_branch_info>();
            var sql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (var dt = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var info = new t_bd_branch_info();
                        info.branch_no = row["branch_no"].ToString().Trim();
                        info.branch_clsno = row["branch_clsno"].ToString().Trim();
                        info.trade_type = row["trade_type"].ToString().Trim();
                        result.Add(info);
                    }
                }
            }

            return result;
        }
    }
}
