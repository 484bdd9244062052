/*
 * Builds the SQL for a report that totals sales, returns, gifts, profit and stock for each branch
 * and age group. A base report service uses it along with a sum fragment, a default sort and a
 * parameter list. GetSqlString first has GetSqlCondtions turn the request conditions into WHERE
 * fragments. That step also narrows branches by branch class, trade type and operator grant, and
 * can clear a flag that forces an empty result. When data is granted, two queries first total net
 * sales, profit and stock cost, and those totals are written into the final SELECT as literal
 * divisors for each row's share. GetParams must produce a parameter for every @name a fragment
 * uses, so both methods test the same keys in the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 年龄销售分析表
    /// </summary>
    public class RptSaleAnalysisAgeAppService : BaseReportAppService<RptSaleAnalysisAgeDTO>
    {
        #region SQL操作
        /// <summary>
        /// 获取SQL语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作用户ID</param>
        /// <param name="currentAreaNo">当前操作用户授权区域</param>
        /// <param name="currentBranchNo">当前操作用户授权门店</param>
        /// <param name="currentBranchTradeType">当前操作用户授权门店类型</param>
        /// <param name=" isAreaLogin">当前操作用户是否区域登陆</param>
        /// <returns>SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Stays zero when there is no data grant or no matching sales, which makes the
            // percentage columns below fall back to 0.00.
            decimal sumAllSaleAmt = 0; //所有分组销售金额（用于计算各组销售额百分比）
            decimal sumAllProfitAmt = 0; //所有分组毛利额（用于计算各组毛利额百分比）
            decimal sumAllStockCostAmt = 0; //所有分组库存成本金额（用于计算各组库存成本百分比）

            // Starts true. GetSqlCondtions sets it false when the branch filters leave no branch;
            // then both total queries are skipped and the main query gets a false predicate.
            bool hasDataGrant = true; //是否拥有数据授权
            // Only decides whether the stock_qty column shows the joined quantity or a constant
            // 0.00; stock cost and its percentage are selected either way.
            bool hasStockRight = GrantSrv.HasStockRight(currentOperId); //是否拥有查看库存的权利
            // Must run before any query text is built, because both the returned fragments and the
            // hasDataGrant flag it sets drive every later step.
            List<string> sqlConditions = GetSqlCondtions(conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo, ref hasDataGrant);

            // One builder is reused for all three queries and cleared between them, so each
            // earlier query is executed from sb before the next Clear.
            StringBuilder sb = new StringBuilder();
            if (hasDataGrant)
            {
                //①查询所有销售额
                #region 1.所有销售额，成本额，毛利
                sb.Append(
@"SELECT SUM(a.sale_amt - a.ret_amt) AS sale_amt, SUM((a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS cost_amt
FROM t_rm_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

                // The first fragment gets WHERE and each later one AND; with an empty list no
                // WHERE clause is written and the totals cover every row.
                string prefix = @"WHERE";
                for (int i = 0; i < sqlConditions.Count; i++)
                {
                    sb.AppendFormat(@"{0} {1}{2}", prefix, sqlConditions[i], Environment.NewLine);
                    prefix = "AND";
                }

                // GetParams gets a null time; the date bounds need no parameters because
                // GetSqlCondtions already inlined them as literals.
                DataTable dt = Repository.Database.SqlQueryForDatatable(sb.ToString(), CommandType.Text,
                    this.GetParams(conditions, null).ToArray());
                try
                {
                    // An aggregate without GROUP BY returns one row even when nothing matches,
                    // with NULL sums in it, so the row check alone does not mean there were sales.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Net sales are sale_amt minus ret_amt, and profit is that minus (sale +
                        // gift − returned) quantity times cost_price; e.g. sales 1000, returns
                        // 100, cost 600 gives 900 and 300.
                        sumAllSaleAmt = Converter.Get<decimal>(dt.Rows[0]["sale_amt"]);
                        sumAllProfitAmt = sumAllSaleAmt - Converter.Get<decimal>(dt.Rows[0]["cost_amt"]);
                    }
                }
                finally
                {
                    // Disposed in finally so the table is released even if reading a cell throws.
                    if (dt != null)
                        dt.Dispose();
                }
                #endregion

                //②查询所有库存成本金额
                #region 2.所有库存成本金额
                sb.Clear();
                // Stock cost is quantity times average cost, joined to item info so the b. item
                // filters still apply to stock rows.
                sb.Append(
@"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

                // Stock rows are filtered without dates, so every fragment whose text contains
                // oper_date is skipped, not only the two date bounds.
                prefix = @"WHERE";
                for (int i = 0; i < sqlConditions.Count; i++)
                {
                    string condition = sqlConditions[i];
                    if (condition.Contains("oper_date"))
                        continue;

                    sb.AppendFormat(@"{0} {1}{2}", prefix, condition, Environment.NewLine);
                    prefix = "AND";
                }

                // Reads the single SUM as a nullable decimal; a NULL sum from no matching stock
                // rows leaves the total at zero.
                var rawQuery = Repository.Database.SqlQuery<decimal?>(sb.ToString(), this.GetParams(conditions, null).ToArray());
                var costValue = rawQuery.FirstOrDefault();
                if (costValue.HasValue)
                    sumAllStockCostAmt = costValue.Value;
                #endregion
            }

            //③查询按年龄分组统计信息
            sb.Clear();
            // The placeholder gets the joined stock quantity only for operators with stock right,
            // otherwise 0.00. profit_rate is row profit over net sales, 0 when sales equal
            // returns; e.g. profit 300 on sales 1000 and returns 100 gives 300/900.
            sb.AppendFormat(
@"SELECT a.branch_no, a.age_id, a.sale_qty, a.sale_amt, a.ret_qty, a.ret_amt, a.giv_qty, a.giv_amt, a.sum_qty, a.sum_amt, a.profit_amt,
b.age_name, c.branch_name, c.branch_clsno, d.branch_clsname,
{0} AS stock_qty, ISNULL(e.stock_cost_amt, 0) AS stock_cost_amt,
CASE WHEN a.sale_amt <> a.ret_amt THEN a.profit_amt / (a.sale_amt - a.ret_amt) ELSE 0 END AS profit_rate",
                hasStockRight ? "ISNULL(e.stock_qty, 0)" : "0.00");

            #region 按销售，库存计算出相应的百分比
            // Totals are written into the text with two decimals, so each share is the row value
            // over the report-wide total; e.g. row net sales 450 over total 900 gives 0.5. A zero
            // total writes 0.00 so no division by zero is emitted.
            if (sumAllSaleAmt != 0)
                sb.AppendFormat(", (a.sale_amt - a.ret_amt) / {0:F2} AS sale_per", sumAllSaleAmt);
            else
                sb.Append(", 0.00 AS sale_per");

            // A negative total profit is still used as the divisor, so shares then take the
            // opposite sign of each row's profit.
            if (sumAllProfitAmt != 0)
                sb.AppendFormat(", a.profit_amt / {0:F2} AS profit_per", sumAllProfitAmt);
            else
                sb.Append(", 0.00 AS profit_per");

            if (sumAllStockCostAmt != 0)
                sb.AppendFormat(", ISNULL(e.stock_cost_amt, 0) / {0:F2} AS stock_cost_per", sumAllStockCostAmt);
            else
                sb.Append(", 0.00 AS stock_cost_per");
            #endregion

            // The sales subquery groups daily sums by branch and the item's age_id from item info.
            // sum_qty counts gifts with sales, while sum_amt leaves gift amounts out.
            sb.Append(@"
FROM (
  SELECT a.branch_no, b.age_id,
  SUM(a.sale_qty) AS sale_qty, SUM(a.sale_amt) AS sale_amt,
  SUM(a.ret_qty) AS ret_qty, SUM(a.ret_amt) AS ret_amt,
  SUM(a.giv_qty) AS giv_qty, SUM(a.giv_amt) AS giv_amt,
  SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS sum_qty,
  SUM(a.sale_amt - a.ret_amt) AS sum_amt,
  SUM(a.sale_amt - a.ret_amt - (a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS profit_amt
  FROM t_rm_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            // The same fragments as the totals query, so the row shares are measured against
            // totals built from the same filtered rows.
            if (hasDataGrant)
            {
                string prefix = @"WHERE";
                for (int i = 0; i < sqlConditions.Count; i++)
                {
                    sb.AppendFormat(@"{0} {1}{2}", prefix, sqlConditions[i], Environment.NewLine);
                    prefix = "AND";
                }
            }
            else
            {
                // With no grant the predicate is always false, so the query still runs and returns
                // its columns with no rows.
                sb.Append(@"WHERE 1 = 2 ");
            }
            // Age group, branch and branch area names are LEFT JOINed, so sales rows with
            // unmatched codes still appear with null names.
            sb.Append(@"GROUP BY a.branch_no, b.age_id
) a
LEFT JOIN t_bd_age_group b WITH(NOLOCK) ON a.age_id = b.age_id
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
LEFT JOIN t_bd_branch_area d WITH(NOLOCK) ON c.branch_clsno = d.branch_clsno
LEFT JOIN (
  SELECT a.branch_no, b.age_id,
  SUM(a.stock_qty) AS stock_qty, SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt
  FROM t_im_branch_stock a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

            // Stock is grouped with the same filters minus dates, matching how the stock cost
            // total was built for stock_cost_per.
            if (hasDataGrant)
            {
                string prefix = @"WHERE";
                //忽略日期查询
                for (int i = 0; i < sqlConditions.Count; i++)
                {
                    string condition = sqlConditions[i];
                    if (condition.Contains("oper_date"))
                        continue;

                    sb.AppendFormat(@"{0} {1}{2}", prefix, condition, Environment.NewLine);
                    prefix = "AND";
                }
            }
            else
            {
                // Same always-false predicate as the sales subquery, so the stock subquery also
                // returns nothing without a grant.
                sb.Append(@"WHERE 1 = 2 ");
            }

            // Stock is matched on both branch and age group; the outer rows come from sales, so a
            // branch and age pair with stock but no sales rows is not listed.
            sb.Append(@"GROUP BY a.branch_no, b.age_id
) e ON a.branch_no = e.branch_no AND a.age_id = e.age_id
");

            // When zero_sale is present and not "1", rows whose net quantity is zero are dropped;
            // when the key is absent every row is kept. This WHERE applies to the outer query's
            // alias a.
            if (conditions.ContainsKey("zero_sale"))
            {
                string zeroSale = ((JToken)conditions["zero_sale"]).ToString().Trim();
                if (zeroSale != "1")
                    sb.Append("WHERE a.sum_qty <> 0");
            }

            return sb.ToString();
        }

        /// <summary>
        /// 获取Sum Select语句片段
        /// </summary>
        /// <returns>Sum Select语句片段</returns>
        protected override string GetSumSqlString()
        {
            // Sums the row columns and recomputes profit_rate from the summed values rather than
            // averaging rates; e.g. rows 100/400 and 50/100 give 150/500 = 0.3. The percentage
            // columns are not summed.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(ret_qty) AS ret_qty, SUM(ret_amt) AS ret_amt,
SUM(giv_qty) AS giv_qty, SUM(giv_amt) AS giv_amt,
SUM(profit_amt) AS profit_amt,
SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt,
SUM(sum_qty) AS sum_qty, SUM(sum_amt) AS sum_amt,
CASE WHEN SUM(sale_amt - ret_amt) <> 0 THEN SUM(profit_amt) / SUM(sale_amt - ret_amt) ELSE 0 END AS profit_rate";
        }

        /// <summary>
        /// 获取默认排序方式
        /// </summary>
        /// <returns>默认排序方式</returns>
        protected override string GetDefaultSort()
        {
            // Orders rows by branch class, then branch, then age group.
            return "branch_clsno, branch_no, age_id";
        }
        #endregion

        #region 参数操作方法
        /// <summary>
        /// 获取Sql参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">时间范围,为空则不处理查询日期范围</param>
        /// <returns>Sql参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same key and non-blank test that GetSqlCondtions
            // uses, so each @name written into a fragment has a matching parameter. Some names
            // differ from their keys, such as rm_counter to @counter_id, and must stay in step.
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the value into a prefix match for LIKE; e.g. "01" matches
                // branch 0101.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // combine_sta, counter, season, fabric, price and age are passed without % because
                // their fragments compare with =.
                list.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //添加一些精确语句
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Compared with newprod_tiem formatted by CONVERT style 23 as yyyy-mm-dd, so the
                // value only matches as a full date string.
                list.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // supcust_no and year_no get a trailing % because their fragments use LIKE.
                list.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            // Called last, after every parameter above has been added to the list it is given.
            this.FilterExactQueryFields(conditions, list);
            return list;
        }
        #endregion

        #region 条件操作方法
        /// <summary>
        /// 获取Sql查询条件
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作用户ID</param>
        /// <param name="currentBranchNo">当前操作用户授权门店</param>
        /// <param name="currentBranchTradeType">当前操作用户授权门店类型</param>
        /// <param name=" isAreaLogin">当前操作用户是否区域登陆</param>
        /// <param name="currentAreaNo">当前操作用户授权区域</param>
        /// <param name="hasDataGrant">是否有数据授权</param>
        /// <returns>Sql查询条件</returns>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            // System setting read with default "0"; when "1", item class and brand accept
            // semicolon-separated lists matched with IN instead of a prefix LIKE.
            bool canMutiSel = (_sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1");
            List<t_bd_branch_info> branchInfoList = null;

            List<string> sqlConditions = new List<string>(); //查询条件中的Sql片段
            List<string> grantBranchList = new List<string>(); //查询条件中的门店ID

            #region 1.1.基本查询条件
            // Dates are parsed and inlined as yyyy-MM-dd literals, and both bounds are inclusive;
            // a blank or unparsable date adds no fragment.
            string strValue;
            DateTime dateValue;
            if (conditions.ContainsKey("beginDate"))
            {
                strValue = ((JToken)conditions["beginDate"]).ToString().Trim();
                if (strValue.Length > 0 && DateTime.TryParse(strValue, out dateValue))
                    sqlConditions.Add(string.Format("a.oper_date >= '{0:yyyy-MM-dd}'", dateValue));
            }
            if (conditions.ContainsKey("endDate"))
            {
                strValue = ((JToken)conditions["endDate"]).ToString().Trim();
                if (strValue.Length > 0 && DateTime.TryParse(strValue, out dateValue))
                    sqlConditions.Add(string.Format("a.oper_date <= '{0:yyyy-MM-dd}'", dateValue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Fragments use alias a for the daily-sum or stock row and b for item info; the
                // sales and stock queries alias their tables this way, so one list fits both.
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
                // Looks for a branch-price row at the first four characters of the branch code,
                // the same four-character prefix the branch grant uses below.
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
                strValue = ((JToken)conditions["item_clsno"]).ToString().Trim();
                if (strValue.Length > 0)
                {
                    if (canMutiSel)
                    {
                        // e.g. "A;B" becomes 'A','B' with any single quote doubled; an empty
                        // segment, as from a trailing semicolon, becomes ''.
                        string[] strArr = strValue.Split(new char[] { ';' });
                        strValue = string.Join(",", strArr.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlConditions.Add(string.Format("b.item_clsno IN ({0})", strValue));
                    }
                    else
                    {
                        sqlConditions.Add("b.item_clsno LIKE @item_clsno");
                    }
                }
            }

            if (conditions.ContainsKey("item_brand"))
            {
                strValue = ((JToken)conditions["item_brand"]).ToString().Trim();
                if (strValue.Length > 0)
                {
                    if (canMutiSel)
                    {
                        string[] strArr = strValue.Split(new char[] { ';' });
                        strValue = string.Join(",", strArr.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlConditions.Add(string.Format("b.item_brand IN ({0})", strValue));
                    }
                    else
                    {
                        sqlConditions.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }

            // Matches branch class exactly when exactFields lists branch_clsno, else by prefix.
            // The branch list is loaded once and reused by the trade-type filter.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                var exactFields = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactFields = ((JToken)conditions["exactFields"]).ToObject<List<string>>();
                }
                if (branchInfoList == null)
                {
                    branchInfoList = GetBranchInfo();
                }
                var clsNo = ((JToken)conditions["branch_clsno"]).ToString().Trim();
                var qlbranch = new List<string>();
                if (exactFields.Contains("branch_clsno"))
                {
                    qlbranch = branchInfoList.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                }
                else
                {
                    qlbranch = branchInfoList.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                }
                // No branch in that class: fragments are cleared and the flag set false, so the
                // report comes back empty.
                if (qlbranch.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
                grantBranchList.AddRange(qlbranch);
            }

            if (conditions.ContainsKey("divOrganizationType")
                && !string.IsNullOrEmpty(((JToken)conditions["divOrganizationType"]).ToObject<string>().Trim()))
            {
                if (branchInfoList == null)
                {
                    branchInfoList = GetBranchInfo();
                }
                var tradeType = ((JToken)conditions["divOrganizationType"]).ToString().Trim();
                var qlbranch = branchInfoList.Where(b => b.trade_type == tradeType).Select(b => b.branch_no).ToList();
                if (qlbranch.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
                // Intersects with the class result when one was built; otherwise the trade-type
                // list stands alone.
                grantBranchList = grantBranchList.Count == 0 ? qlbranch : grantBranchList.Intersect(qlbranch).ToList();
                if (grantBranchList.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
            }
            #endregion

            #region 1.2.所有登录操作员必须应用数据授权范围
            // A null result adds no grant limit; an empty list means the operator may see no
            // branch, which blanks the report.
            var oprgrantBranchList = this.GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (oprgrantBranchList != null)
            {
                if (oprgrantBranchList.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }

                // e.g. filters giving 0101 and 0102 and a grant of 0102 and 0103 leave only 0102.
                grantBranchList = grantBranchList.Count == 0 ? oprgrantBranchList : grantBranchList.Intersect(oprgrantBranchList).ToList();
                if (grantBranchList.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
            }
            #endregion

            #region 1.4.门店列表查询
            // When no filter or grant produced branches, no branch fragment is added.
            if (grantBranchList.Count > 0)
            {
                // Branch codes are matched against the first four characters of a.branch_no, the
                // same length GetBranchInfo loads.
                string strBranchStr = string.Join(",", grantBranchList.Select(b => string.Format("'{0}'", b)));
                sqlConditions.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", strBranchStr));
            }
            #endregion

            return sqlConditions;
        }

        /// <summary>
        /// 系统内的所有的门店信息
        /// </summary>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            var branchinfo = new List<t_bd_branch_info>();
            // Only four-character branch codes are loaded, so the class and trade-type filters
            // resolve to these codes.
            var sql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (var rawtable = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, new SqlParameter[0]))
            {
                if (rawtable != null && rawtable.Rows.Count > 0)
                {
                    t_bd_branch_info info = null;
                    foreach (DataRow row in rawtable.Rows)
                    {
                        info = new t_bd_branch_info();
                        // Values are trimmed so padding does not stop the equality and StartsWith
                        // comparisons above from matching.
                        info.branch_no = row["branch_no"].ToString().Trim();
                        info.branch_clsno = row["branch_clsno"].ToString().Trim();
                        info.trade_type = row["trade_type"].ToString().Trim();
                        branchinfo.Add(info);
                    }
                }
            }
            // Returns an empty list when the table has no rows, and then any class or trade-type
            // filter blanks the report.
            return branchinfo;
        }
        #endregion
    }

    /// <summary>
    /// 年龄销售分析表
    /// </summary>
    public class RptSaleAnalysisAgeDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 部门编码
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 年龄段
        /// </summary>
        public string age_id { get; set; }
        /// <summary>
        /// 年龄段描述
        /// </summary>
        public string age_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt { get; set; }
        /// <summary>
        /// 合计数量
        /// </summary>
        public decimal? sum_qty { get; set; }
        /// <summary>
        /// 合计金额
        /// </summary>
        public decimal? sum_amt { get; set; }
        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// 毛利率                
        /// </summary>
        public decimal? profit_rate { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 库存成本额
        /// </summary>
        public decimal? stock_cost_amt { get; set; }
        /// <summary>
        /// 销售额百分比
        /// </summary>
        public decimal? sale_per { get; set; }
        /// <summary>
        /// 毛利额百分比
        /// </summary>
        public decimal? profit_per { get; set; }
        /// <summary>
        /// 库存成本额百分比
        /// </summary>
        public decimal? stock_cost_per { get; set; }
    }
}
