/*
 * Builds the SQL for a sales report grouped by branch and item price property, with per-branch
 * stock joined in. GetSqlString first gets WHERE fragments and a hasDataGrant flag from
 * GetSqlCondtions. It then runs two aggregate queries for the overall net sale amount, profit and
 * stock cost. Those totals are written into the main query as the divisors of the share columns.
 * GetParams must add a parameter for every @-placeholder that GetSqlCondtions emits, so both check
 * the same condition keys with the same blank test. GetSumSqlString and GetDefaultSort supply the
 * totals expressions and the default ordering to the base report class.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisPriceFeatureAppService : BaseReportAppService<RptSaleAnalysisPriceFeatureDTO>
    {
        /// <summary>
        /// 获取主体数据sql
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The totals start at zero, so when there is no grant or no matching rows the share
            // columns fall back to a constant 0.00.
            decimal totalSaleAmt = 0;
            decimal totalProfitAmt = 0;
            decimal totalStockCostAmt = 0;
            // This stays true unless GetSqlCondtions clears it because the branch filters leave no
            // branch.
            bool hasDataGrant = true;
            // Without stock right the stock_qty column becomes the constant 0.00. The stock cost
            // columns are still shown.
            bool hasStockRight = this.GrantSrv.HasStockRight(currentOperId);
            var conditionSQLs = this.GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref hasDataGrant);
            StringBuilder sbSQL = new StringBuilder(1024);

            //统计总销售金额、总毛利、总库存成本
            if (hasDataGrant)
            {
                // Cost is counted on sold plus given minus returned quantity. For example,
                // sale_amt 100, ret_amt 10, sale_qty 5, giv_qty 1, ret_qty 1 and cost_price 12
                // give a net sale of 90, a cost of 60 and a profit of 30.
                sbSQL.Append(@"SELECT SUM(a.sale_amt - a.ret_amt) AS sale_amt, SUM((a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS cost_amt
FROM t_rm_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                // The first fragment gets WHERE and each later one AND. An empty fragment list
                // leaves the query unfiltered.
                string connector1 = "WHERE";
                for (int i = 0; i < conditionSQLs.Count; i++)
                {
                    sbSQL.AppendFormat("{0} {1}{2}", connector1, conditionSQLs[i], Environment.NewLine);
                    connector1 = "AND";
                }
                // The parameters come from GetParams on the same conditions, so each @-placeholder
                // in the fragments has a value.
                using (System.Data.DataTable dtAmt = this.Repository.Database.SqlQueryForDatatable(sbSQL.ToString(), System.Data.CommandType.Text, this.GetParams(conditions).ToArray()))
                {
                    if (dtAmt != null && dtAmt.Rows.Count > 0)
                    {
                        totalSaleAmt = Converter.Get<decimal>(dtAmt.Rows[0]["sale_amt"]);
                        totalProfitAmt = totalSaleAmt - Converter.Get<decimal>(dtAmt.Rows[0]["cost_amt"]);
                    }
                }
                // The builder is reused for the stock cost total, so it must be cleared first.
                sbSQL.Clear();
                sbSQL.Append(@"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                connector1 = "WHERE";
                for (int i = 0; i < conditionSQLs.Count; i++)
                {
                    string condition = conditionSQLs[i];
                    // Only the begin and end date fragments contain oper_date. Skipping them sums
                    // stock for the filtered items and branches without the report's date range.
                    if (!condition.Contains("oper_date"))
                    {
                        sbSQL.AppendFormat("{0} {1}{2}", connector1, condition, Environment.NewLine);
                    connector1 = "AND";
                    }
                }
                // The full parameter list is still passed. The date fragments embed literal dates
                // rather than parameters, so dropping them leaves no parameter without a
                // placeholder.
                var resultList = this.Repository.Database.SqlQuery<decimal?>(sbSQL.ToString(), this.GetParams(conditions).ToArray());
                // SUM returns a single row, which is NULL when no stock rows match. In that case
                // totalStockCostAmt keeps its zero.
                decimal? result = resultList.FirstOrDefault();
                if (result != null)
                    totalStockCostAmt = result.Value;
            }

            sbSQL.Clear();
            // profit_rate is computed per row and is 0 when sales and returns cancel out, which
            // avoids a division by zero.
            sbSQL.AppendFormat(@"SELECT a.branch_no, a.price_property AS price_feature_id, a.sale_qty, a.sale_amt, a.ret_qty, a.ret_amt, a.giv_qty, a.giv_amt, a.sum_qty, a.sum_amt, a.profit_amt,
b.price_feature_name, c.branch_name, c.branch_clsno, d.branch_clsname,
{0} AS stock_qty, ISNULL(e.stock_cost_amt, 0) AS stock_cost_amt,
CASE WHEN a.sale_amt <> a.ret_amt THEN a.profit_amt / (a.sale_amt - a.ret_amt) ELSE 0 END AS profit_rate",
 hasStockRight ? "ISNULL(e.stock_qty, 0)" : "0.00");
            // Each total is written into the SQL text with two decimals, for example 1234.567
            // becomes "/ 1234.57". A zero total produces a constant 0.00 instead of a division by
            // zero.
            if (totalSaleAmt != 0)
                sbSQL.AppendFormat(", (a.sale_amt - a.ret_amt) / {0:F2} AS sale_per", totalSaleAmt);
            else
                sbSQL.Append(", 0.00 AS sale_per");
            if (totalProfitAmt != 0)
                sbSQL.AppendFormat(", a.profit_amt / {0:F2} AS profit_per", totalProfitAmt);
            else
                sbSQL.Append(", 0.00 AS profit_per");
            if (totalStockCostAmt != 0)
                sbSQL.AppendFormat(", ISNULL(e.stock_cost_amt, 0) / {0:F2} AS stock_cost_per", totalStockCostAmt);
            else
                sbSQL.Append(", 0.00 AS stock_cost_per");
            // The inner query aggregates the daily rows per branch and price property. sum_qty is
            // sold minus returned plus given, and profit_amt uses the same cost rule as the total
            // above.
            sbSQL.Append(@"
FROM (
  SELECT a.branch_no, b.price_property,
  SUM(a.sale_qty) AS sale_qty, SUM(a.sale_amt) AS sale_amt,
  SUM(a.ret_qty) AS ret_qty, SUM(a.ret_amt) AS ret_amt,
  SUM(a.giv_qty) AS giv_qty, SUM(a.giv_amt) AS giv_amt,
  SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS sum_qty,
  SUM(a.sale_amt - a.ret_amt) AS sum_amt,
  SUM(a.sale_amt - a.ret_amt - (a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS profit_amt
  FROM t_rm_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            if (hasDataGrant)
            {
                string connector1 = "WHERE";
                for (int i = 0; i < conditionSQLs.Count; i++)
                {
                    sbSQL.AppendFormat("{0} {1}{2}", connector1, conditionSQLs[i], Environment.NewLine);
                    connector1 = "AND";
                }
            }
            else
            {
                // With no grant, a condition that is always false still yields a valid query whose
                // result is empty.
                sbSQL.Append("WHERE 1 = 2 ");
            }
            // Left joins keep sales groups that have no price feature name, branch, area or stock
            // row. Stock subquery e must match on both branch and price property.
            sbSQL.Append(@"GROUP BY a.branch_no, b.price_property
) a
LEFT JOIN t_bd_price_feature_code b WITH(NOLOCK) ON a.price_property = b.price_feature_id
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
LEFT JOIN t_bd_branch_area d WITH(NOLOCK) ON c.branch_clsno = d.branch_clsno
LEFT JOIN (
  SELECT a.branch_no, b.price_property,
  SUM(a.stock_qty) AS stock_qty, SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt
  FROM t_im_branch_stock a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            if (hasDataGrant)
            {
                string connector1 = "WHERE";
                // Date fragments are dropped, so these stock rows are built from the same filters
                // as the stock total above.
                for (int i = 0; i < conditionSQLs.Count; i++)
                {
                    string condition = conditionSQLs[i];
                    if (!condition.Contains("oper_date"))
                    {
                        sbSQL.AppendFormat("{0} {1}{2}", connector1, condition, Environment.NewLine);
                        connector1 = "AND";
                    }
                }
            }
            else
            {
                sbSQL.Append("WHERE 1 = 2 ");
            }
            sbSQL.Append(@"GROUP BY a.branch_no, b.price_property
) e ON a.branch_no = e.branch_no AND a.price_property = e.price_property
");
            // A zero_sale value of "1" keeps groups with zero net quantity, and any other value
            // removes them. When the key is absent, no filter is added.
            if (conditions.ContainsKey("zero_sale"))
            {
                string zero_sale = conditions["zero_sale"].ToString().Trim();
                if (zero_sale != "1")
                {
                    sbSQL.Append("WHERE a.sum_qty <> 0");
                }
            }
            return sbSQL.ToString();
        }
        protected override string GetSumSqlString()
        {
            // profit_rate is recomputed from the summed amounts rather than averaged over rows.
            // The share columns have no totals expression.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(ret_qty) AS ret_qty, SUM(ret_amt) AS ret_amt,
SUM(giv_qty) AS giv_qty, SUM(giv_amt) AS giv_amt,
SUM(profit_amt) AS profit_amt,
SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt,
SUM(sum_qty) AS sum_qty, SUM(sum_amt) AS sum_amt,
CASE WHEN SUM(sale_amt - ret_amt) <> 0 THEN SUM(profit_amt) / SUM(sale_amt - ret_amt) ELSE 0 END AS profit_rate";
        }
        protected override string GetDefaultSort()
        {
            return "branch_clsno, branch_no, price_feature_id";
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = default(DateTime?))
        {
            // Each parameter is added only when its value is non-blank after trimming. This is the
            // same test GetSqlCondtions uses before emitting the matching placeholder.
            List<SqlParameter> sp = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns LIKE into a prefix match, so "0101" also matches "010123".
                sp.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // Values compared with = in GetSqlCondtions get no % suffix.
                sp.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The parameter name differs from the condition key here, and also for fabric_id
                // and pricefea_id. It must match the placeholder written in GetSqlCondtions.
                sp.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            //处理需要精确查询的字段
            this.FilterExactQueryFields(conditions, sp);
            return sp;
        }
        /// <summary>
        /// Returns fragments that use alias a for the sales or stock table and alias b for item
        /// info. When the branch class, trade type or grant list leaves no branch, it returns an
        /// empty list with hasDataGrant set to false.
        /// </summary>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            //商品品类及商品品牌查询模式
            bool stock_quey_many_sel = this._sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";
            List<t_bd_branch_info> branchList = null;
            List<string> branchNoListGrant = new List<string>();
            List<string> sqlContitions = new List<string>();
            // Dates that are blank or unparseable are ignored. Valid ones are written as
            // yyyy-MM-dd literals, and both bounds are inclusive. GetSqlString recognises these
            // fragments by the text oper_date.
            if (conditions.ContainsKey("beginDate"))
            {
                string vbeginDate = conditions["beginDate"].ToString().Trim();
                if (vbeginDate.Length > 0)
                {
                    DateTime dv;
                    if (DateTime.TryParse(vbeginDate, out dv))
                        sqlContitions.Add(string.Format("a.oper_date >= '{0:yyyy-MM-dd}'", dv));
                }
            }
            if (conditions.ContainsKey("endDate"))
            {
                string vendDate = conditions["endDate"].ToString().Trim();
                if (vendDate.Length > 0)
                {
                    DateTime dv;
                    if (DateTime.TryParse(vendDate, out dv))
                        sqlContitions.Add(string.Format("a.oper_date <= '{0:yyyy-MM-dd}'", dv));
                }
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("b.combine_sta = @combine_sta");
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The counter filter matches price rows on the first four characters of branch_no,
                // the same branch code used by the final grant filter.
                sqlContitions.Add("EXISTS (SELECT 1 FROM t_pc_branch_price t1 WITH(NOLOCK) WHERE t1.branch_no = LEFT(a.branch_no, 4) AND t1.item_no = a.item_no AND t1.counter_id = @counter_id)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("b.year_no LIKE @year_no");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("b.season_no = @season_id");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // CONVERT style 23 renders the date as yyyy-mm-dd, and that text is compared with
                // the whole online_year value.
                sqlContitions.Add("CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year");
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("b.fabric_no = @fabric_no");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("b.price_property = @price_property");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sqlContitions.Add("b.age_id = @age_id");
            }
             if (conditions.ContainsKey("item_clsno"))
            {
                string item_clsno = conditions["item_clsno"].ToString().Trim();
                if (item_clsno.Length > 0)
                {
                    // In multi-select mode the value is split on semicolons into an exact IN list.
                    // For example, "A;B'C" becomes 'A','B''C', with single quotes doubled.
                    if (stock_quey_many_sel)
                    {
                        string[] items = item_clsno.Split(';');
                        item_clsno = string.Join(",", items.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlContitions.Add(string.Format("b.item_clsno IN ({0})", item_clsno));
                    }
                    else
                    {
                        sqlContitions.Add("b.item_clsno LIKE @item_clsno");
                    }
                }
            }
            if (conditions.ContainsKey("item_brand"))
            {
                string item_brand = conditions["item_brand"].ToString().Trim();
                if (item_brand.Length > 0)
                {
                    if (stock_quey_many_sel)
                    {
                        string[] items = item_brand.Split(';');
                        item_brand = string.Join(",", items.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlContitions.Add(string.Format("b.item_brand IN ({0})", item_brand));
                    }
                    else
                    {
                        sqlContitions.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }
            //根据权限获取机构列表
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // If exactFields lists branch_clsno, the class is matched exactly. Otherwise it is
                // a prefix match.
                var exactFields = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactFields = conditions["exactFields"].ToObject<List<string>>();

                }
                // The branch list is loaded at most once per call and shared with the trade type
                // filter below.
                if (branchList == null)
                {
                    branchList = GetBranchInfo();
                }
                string clsNo = conditions["branch_clsno"].ToString().Trim();
                List<string> nos = new List<string>();
                //机构类型
                if (exactFields.Contains("branch_clsno"))
                {
                    nos = branchList.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                }
                else
                {
                    // For example, clsNo "01" matches branches whose class is "01" or "0102".
                    nos = branchList.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                }
                //对应的branch_no不存在则不需要执行查询
                if (nos.Count == 0)
                {
                    // Clearing the fragments and the flag makes GetSqlString replace every filter
                    // with the always-false condition.
                    sqlContitions.Clear();
                    hasDataGrant = false;
                    return sqlContitions;
                }
                branchNoListGrant.AddRange(nos);

            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                if (branchList == null)
                {
                    branchList = GetBranchInfo();
                }
                string tradeType = conditions["divOrganizationType"].ToString().Trim();
                List<string> nos = branchList.Where(b => b.trade_type == tradeType).Select(b => b.branch_no).ToList();
                //对应的branch_no不存在则不需要执行查询
                if (nos.Count == 0)
                {
                    sqlContitions.Clear();
                    hasDataGrant = false;
                    return sqlContitions;
                }
                // When both a class and a trade type are given, only branches satisfying both
                // remain.
                branchNoListGrant = branchNoListGrant.Count == 0 ? nos : branchNoListGrant.Intersect(nos).ToList();
                if (branchNoListGrant.Count == 0)
                {
                    sqlContitions.Clear();
                    hasDataGrant = false;
                    return sqlContitions;
                }
            }
            // A null result adds no grant restriction. An empty list means the operator may see no
            // branch, so no data is returned.
            List<string> dateGrants = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (dateGrants != null)
            {
                if (dateGrants.Count == 0)
                {
                    sqlContitions.Clear();
                    hasDataGrant = false;
                    return sqlContitions;
                }
                branchNoListGrant = branchNoListGrant.Count == 0 ? dateGrants : branchNoListGrant.Intersect(dateGrants).ToList();
                if (branchNoListGrant.Count == 0)
                {
                    sqlContitions.Clear();
                    hasDataGrant = false;
                    return sqlContitions;
                }
            }
            // For example, the list ["0101","0102"] becomes LEFT(a.branch_no, 4) IN
            // ('0101','0102'). Because the fragment uses alias a, it applies to both the sales and
            // the stock queries.
            if (branchNoListGrant.Count > 0)
            {
                string gc = string.Join(",", branchNoListGrant.Select(b => string.Format("'{0}'", b == null ? b : b.Replace("'", "''"))));
                sqlContitions.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", gc));
            }
            return sqlContitions;
        }

        /// <summary>
        /// 获取所有的门店编号信息
        /// </summary>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            List<t_bd_branch_info> list = new List<t_bd_branch_info>();
            // Only four-character branch numbers are loaded, which matches the LEFT(a.branch_no,
            // 4) comparisons. Values are trimmed before use.
            string query = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (System.Data.DataTable data = this.Repository.Database.SqlQueryForDatatable(query, System.Data.CommandType.Text))
            {
                // An empty result returns an empty list. The class and trade type filters then
                // find no branch and clear the grant.
                if (data != null && data.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow row in data.Rows)
                    {
                        t_bd_branch_info model = new t_bd_branch_info();
                        model.branch_no = row["branch_no"].ToString().Trim();
                        model.branch_clsno = row["branch_clsno"].ToString().Trim();
                        model.trade_type = row["trade_type"].ToString().Trim();
                        list.Add(model);
                    }
                }
            }
            return list;
        }
    }
}
