/*
 * Builds the SQL text and parameters for a report that totals daily sales by branch and item
 * class. GetSqlCondtions turns the filter dictionary into SQL predicate strings, narrows them by
 * data rights and branch lists, and reports a denial through its ref flag. GetSqlString feeds
 * those predicates into a main query that aggregates t_rm_daysum per branch and class. In the
 * ixsavel_customize mode, it first runs two totals queries whose results are written into the SQL
 * as divisors for share columns, and it adds a stock join. GetParams builds SqlParameters from the
 * same condition keys, so predicate placeholder names and parameter names must stay in step.
 * GetBranchInfo loads four-character branches for the branch-class and trade-type filters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 分类进销报表应用服务
    /// </summary>
    public partial class RptSaleAnalysisClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        #region override 基类虚方法
        /// <summary>
        /// 获取查询sql
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //客户定制专用
            //销售金额占比=销售金额合计/销售金额合计合计
            //毛利额=销售金额合计-销售成本合计
            //库存占比=库存成本合计/库存金额合计合计
            bool isValnerixCustom = _sysSetSrv.GetSystemValByVarId("ixsavel_customize") == "1";

            // The three totals stay 0 unless custom mode runs with data access. A 0 total makes
            // the matching share column a constant 0.00 instead of a division, so the main query
            // never divides by zero.
            decimal saleAmtAll = 0;//销售占比所用到的 合计合计
            decimal profitAmtAll = 0;//毛利占比所用到的合计合计
            decimal stockCostAmtAll = 0;//库存占比 所用到的合计合计
            // Set to false by GetSqlCondtions when rights or branch filters leave nothing to show.
            // The query is then still built, but with WHERE 1 = 2, so it returns no rows.
            bool hasDataGrant = true;//数据权限

            // Only decides whether stock_qty is read from the stock join in custom mode;
            // stock_cost_amt and stock_cost_per are filled either way.
            bool isGrant = this.GrantSrv.HasStockRight(currentOperId);//true 代表有库存数据查询权限

            // Must run before any SQL is built, since it sets hasDataGrant by ref. The same
            // predicate list is reused by the totals, sales and stock queries, each skipping
            // entries that don't fit it.
            List<string> lstConditions = GetSqlCondtions(conditions, currentOperId,
                                            currentBranchNo, currentBranchTradeType, isAreaLogin,
                                            currentAreaNo, ref hasDataGrant);


            #region 查询条件

            StringBuilder sb = new StringBuilder();

            if (hasDataGrant)
            {
                #region 销售SQL

                // Custom mode runs two queries up front so that each row can be divided by a grand
                // total taken over the same filters.
                if (isValnerixCustom)
                {
                    // Uses the same net-amount and cost formulas as sum_amt and profit_amt in the
                    // main query, so sale_per and profit_per over all rows add up to 1. For
                    // example, row profits of 30 and 70 over a total of 100 give 0.30 and 0.70.
                    sb.Append(
            @"SELECT SUM(a.sale_amt - a.ret_amt) AS sale_amt, SUM((a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS cost_amt
FROM t_rm_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
"
        );

                    // The first predicate gets WHERE and each later one AND; with no predicates
                    // the query runs unfiltered.
                    string flag = "WHERE";
                    for (int i = 0; i < lstConditions.Count; i++)
                    {
                        sb.AppendFormat("{0} {1}{2}", flag, lstConditions[i], Environment.NewLine);
                        flag = "AND";
                    }

                    // Without GROUP BY the query yields one row. SUM over no matching rows gives
                    // NULL, and 0 is passed as the fallback for both reads.
                    using (DataTable dt = ((DbContext)Repository).Database.SqlQueryForDatatable(sb.ToString(), CommandType.Text, GetParams(conditions).ToArray()))
                    {
                        if(dt!=null && dt.Rows.Count>0)
                        {
                            //销售占比所用到的 合计合计
                            saleAmtAll = Converter.Get<decimal>(dt.Rows[0]["sale_amt"], 0);
                            decimal cost_amt = Converter.Get<decimal>(dt.Rows[0]["cost_amt"], 0);

                            //毛利占比所用到的合计合计
                            profitAmtAll = saleAmtAll - cost_amt;
                        }
                    }

                    //清空
                    sb.Clear();

                    // Stock value is quantity times average cost; this total becomes the divisor
                    // of stock_cost_per.
                    sb.Append(
            @"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                    string flag1 = "WHERE";
                    for (int i = 0; i < lstConditions.Count; i++)
                    {
                        string str = lstConditions[i];

                        // Predicates containing oper_date are skipped, so stock totals ignore the
                        // report's date range. Every other filter still applies through the same a
                        // and b aliases.
                        if (!str.Contains("oper_date"))
                        {
                            sb.AppendFormat("{0} {1}{2}", flag1, lstConditions[i], Environment.NewLine);
                            flag1 = "AND";
                        }
                    }

                  // No matching stock rows make SUM return NULL, so costAmtAll has no value and
                  // stockCostAmtAll stays 0.
                  var t = ((DbContext)Repository).Database.SqlQuery<decimal?>(sb.ToString(), GetParams(conditions).ToArray());

                   decimal? costAmtAll = t.FirstOrDefault();

                    //库存占比 所用到的合计合计
                    if (costAmtAll.HasValue)
                        stockCostAmtAll = costAmtAll.Value;
                }



                #endregion
            }

            // Reset so the main query starts empty whether or not the totals queries used the
            // builder.
            sb.Clear();

            // Outer select over the per-branch, per-class aggregate a. per is sale_amt over amt
            // (quantity sold times branch price), e.g. 90 / 100 gives 0.9. profit_rate divides
            // profit by net sales, e.g. 30 / (120 - 20) gives 0.3. Both CASE guards return 0
            // instead of dividing by zero.
            sb.Append(@"SELECT a.branch_no, a.item_clsno, a.sale_qty, a.sale_amt, a.ret_qty, a.ret_amt, a.giv_qty, a.giv_amt, a.sum_qty, a.sum_amt,
a.profit_amt, a.pre_amt, a.not_tax_amt, a.amt,
b.item_clsname, c.branch_name, c.branch_clsno, d.branch_clsname,
a.sale_amt - a.ret_amt - a.not_tax_amt AS tax_amt,
CASE a.amt WHEN 0 THEN 0 ELSE a.sale_amt / a.amt END AS per,
CASE WHEN a.sale_amt <> a.ret_amt THEN a.profit_amt / (a.sale_amt - a.ret_amt) ELSE 0 END AS profit_rate");

            // Stock columns read the join e, which is added further down only in custom mode.
            // Otherwise, constant zeros keep the same result columns in both modes.
            if (isValnerixCustom)
            {
                //库存数量
                sb.AppendFormat(", {0} AS stock_qty, ISNULL(e.stock_cost_amt, 0) AS stock_cost_amt",
                  //若没有库存查询权限 赋值0
                  isGrant ? "ISNULL(e.stock_qty, 0)" : "0.00");
            }
            else
            {
                sb.Append(", 0.00 AS stock_qty, 0.00 AS stock_cost_amt");
            }

            //销售占比
            if (saleAmtAll != 0)
            {
                // The total is written into the SQL text with two decimals (e.g. 12345.678 becomes
                // 12345.68) rather than passed as a parameter.
                sb.AppendFormat(", (a.sale_amt - a.ret_amt) / {0:F2} AS sale_per", saleAmtAll);
            }
            else
            {
                sb.Append(", 0.00 AS sale_per");
            }

            //毛利占比
            if (profitAmtAll != 0)
            {
                // profitAmtAll is negative when cost exceeds sales; the nonzero test still lets it
                // divide, which flips the sign of every share.
                sb.AppendFormat(", a.profit_amt / {0:F2} AS profit_per", profitAmtAll);
            }
            else
            {
                sb.Append(", 0.00 AS profit_per");
            }

            //库存占比
            if (stockCostAmtAll != 0)
            {
                // ISNULL covers classes that have sales but no row in the stock join.
                sb.AppendFormat(", ISNULL(e.stock_cost_amt, 0) / {0:F2} AS stock_cost_per", stockCostAmtAll);
            }
            else
            {
                sb.Append(", 0.00 AS stock_cost_per");
            }


            // Groups daily sums by branch and item class. sum_qty counts given units as sold, and
            // profit_amt is net sales minus cost of sold plus given minus returned units.
            // not_tax_amt removes the item's sale_tax rate, e.g. 113 at 0.13 gives 100. Branch
            // prices join on the first four characters of a.branch_no.
            sb.Append(@"
FROM (
  SELECT a.branch_no, b.item_clsno,
  SUM(a.sale_qty) AS sale_qty, SUM(a.sale_amt) AS sale_amt,
  SUM(a.ret_qty) AS ret_qty, SUM(a.ret_amt) AS ret_amt,
  SUM(a.giv_qty) AS giv_qty, SUM(a.giv_amt) AS giv_amt,
  SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS sum_qty,
  SUM(a.sale_amt - a.ret_amt) AS sum_amt,
  SUM(a.sale_amt - a.ret_amt - (a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS profit_amt,
  SUM(a.pre_amt) AS pre_amt,
  SUM((a.sale_amt - a.ret_amt) / (1 + ISNULL(b.sale_tax, 0))) AS not_tax_amt,
  SUM(a.sale_qty * ISNULL(c.sale_price, 0)) AS amt
  FROM t_rm_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
  LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no
");

            #region 日销售汇总表

            // Without data access the inner query gets WHERE 1 = 2 and the report is empty.
            if (hasDataGrant)
            {
                string flag = "WHERE";
                for (int i = 0; i < lstConditions.Count; i++)
                {
                    string str = lstConditions[i];
                    // The counter EXISTS predicate is left out here and replaced by a direct test
                    // on c.counter_id, as c is already the branch price row for the same item and
                    // four-character branch.
                    if (!str.Contains("counter_id"))
                    {
                        sb.AppendFormat("{0} {1}{2}", flag, lstConditions[i], Environment.NewLine);
                        flag = "AND";
                    }
                }
                //按柜组查询
                if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
                {
                    // Uses the current flag, so this becomes WHERE when no other predicate was
                    // appended.
                    sb.AppendFormat("{0} c.counter_id = @counter_id{1}", flag, Environment.NewLine);
                }
            }
            else
            {
                sb.Append("WHERE 1 = 2 ");
            }
            #endregion

            // Names are attached after grouping: class name, then branch name and branch class,
            // then that class's name. LEFT JOINs keep rows whose lookups are missing.
            sb.Append(@"GROUP BY a.branch_no, b.item_clsno
) a
LEFT JOIN t_bd_item_cls b WITH(NOLOCK) ON a.item_clsno = b.item_clsno
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
LEFT JOIN t_bd_branch_area d WITH(NOLOCK) ON c.branch_clsno = d.branch_clsno
");

            #region 库存

            if (isValnerixCustom)
            {
                // Stock is grouped by the same branch and class keys, so at most one stock row
                // joins each sales row. Groups with stock but no sales don't appear, because the
                // join starts from the sales side.
                sb.Append(@"LEFT JOIN (
  SELECT a.branch_no, b.item_clsno,
  SUM(a.stock_qty) AS stock_qty, SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt
  FROM t_im_branch_stock a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                #region 库存
                if (hasDataGrant)
                {
                    string flag = "WHERE";
                    for (int i = 0; i < lstConditions.Count; i++)
                    {
                        string str = lstConditions[i];
                        // Same oper_date exclusion as the stock total, so per-row stock and its
                        // divisor share identical filters.
                        if (!str.Contains("oper_date"))
                        {
                            sb.AppendFormat("{0} {1}{2}", flag, lstConditions[i], Environment.NewLine);
                            flag = "AND";
                        }
                    }
                }
                else
                {
                    // Keeps the stock subquery empty together with the sales subquery.
                    sb.Append("WHERE 1 = 2 ");
                }
                #endregion

                sb.Append(@"GROUP BY a.branch_no, b.item_clsno
) e ON a.branch_no = e.branch_no AND a.item_clsno = e.item_clsno
");
            }
            #endregion

            #region 是否显示零销售

            // Applies to the outer result after all joins, where a is the grouped sales set. Rows
            // are hidden only when zero_sale is present and not 1; a missing key shows
            // zero-quantity rows.
            if (conditions.ContainsKey("zero_sale"))
            {
                string chk = conditions["zero_sale"].ToString().Trim();
                if(chk!="1")
                    sb.Append("WHERE a.sum_qty <> 0");
            }

            #endregion

            #endregion

            return sb.ToString();
        }

        /// <summary>
        /// Adds a parameter for each condition key whose trimmed value is non-empty. LIKE targets
        /// get a trailing % for prefix matching (e.g. 0101 becomes 0101%), while combine_sta,
        /// counter, online year, season, fabric, price property and age stay exact. Dates are not
        /// parameters, since GetSqlCondtions writes them as literals.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            //按柜组
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The rm_counter key feeds @counter_id, which both the EXISTS predicate and the
                // c.counter_id test use.
                parms.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // Parameter names differ from the keys here: fabric_id feeds @fabric_no and
                // pricefea_id feeds @price_property, matching the predicates in GetSqlCondtions.
                parms.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }


            // Runs last, after every wildcard has been appended.
            this.FilterExactQueryFields(conditions, parms);

            return parms;
        }

        #endregion

        #region override 业务逻辑

        #region 查询条件[门店、类别、日期、是否联营/自营、门店类型、区域、输入精确匹配标识、大类、商品部自有单词多选]
        /// <summary>
        /// 查询条件[门店、类别、日期、是否联营/自营、门店类型、区域、输入精确匹配标识、大类、商品部自有单词多选]
        /// </summary>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,
            string currentAreaNo, ref bool hasDataGrant)
        {

            //是否 按商品部自有属性“品类、品牌”可进行多选查询。 1.可多选
            bool useShộpChoose = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";


            // Loaded at most once, on first need by the branch-class or trade-type filter.
            List<t_bd_branch_info> branches = null;
            //允许的门店列表
            List<string> grantBranchList = new List<string>();

            // Every denial path clears this list and sets hasDataGrant to false. Callers must
            // check the flag, because an empty list with the flag still true simply means no
            // filters.
            List<string> lstSqlCondition = new List<string>();

            //开始日期
            if (conditions.ContainsKey("beginDate"))
            {
                DateTime tempDate;
                string beginDate = conditions["beginDate"].ToString().Trim();
                if (beginDate.Length > 0 && DateTime.TryParse(beginDate, out tempDate))
                {
                    // Dates are written as yyyy-MM-dd literals, and both bounds are inclusive.
                    // Text that fails to parse adds no bound.
                    lstSqlCondition.Add(string.Format("a.oper_date >= '{0:yyyy-MM-dd}'",tempDate));
                }
            }

            //结束日期
            if (conditions.ContainsKey("endDate"))
            {
                DateTime tempDate;
                string endDate = conditions["endDate"].ToString().Trim();
                if (endDate.Length > 0 && DateTime.TryParse(endDate, out tempDate))
                {
                    lstSqlCondition.Add(string.Format("a.oper_date <= '{0:yyyy-MM-dd}'", tempDate));
                }
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("a.item_no LIKE @item_no");
            }

            //按供应商                    
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
             
                  // Matches the item's main supplier by prefix.
                  lstSqlCondition.Add("b.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("b.combine_sta = @combine_sta");
            }

            //按柜组
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // Checks the counter through branch prices keyed by the first four characters of
                // the branch. GetSqlString drops this entry from the main sales query but keeps it
                // in the totals and stock queries.
                lstSqlCondition.Add("EXISTS (SELECT 1 FROM t_pc_branch_price t1 WITH(NOLOCK) WHERE t1.branch_no = LEFT(a.branch_no, 4) AND t1.item_no = a.item_no AND t1.counter_id = @counter_id)");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("b.year_no LIKE @year_no");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("b.season_no = @season_id");
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Compares the item's newprod_tiem as a yyyy-mm-dd string (style 23) by equality,
                // so online_year matches one whole date.
                lstSqlCondition.Add("CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year");
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("b.fabric_no = @fabric_no");
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("b.price_property = @price_property");
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                lstSqlCondition.Add("b.age_id = @age_id");
            }

            if (conditions.ContainsKey("item_clsno"))
            {
                string clsNo = conditions["item_clsno"].ToString().Trim();
                if (clsNo.Length > 0)
                {
                    // With multi-select on, values separated by ; become a quoted IN list with
                    // single quotes doubled, e.g. 01;02 gives b.item_clsno IN ('01','02').
                    // Otherwise the value is a prefix match through @item_clsno.
                    if (useShộpChoose)
                    {
                        //多选
                        string[] arrClsNo = clsNo.Split(';');
                        clsNo = string.Join(",", arrClsNo.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        lstSqlCondition.Add(string.Format("b.item_clsno IN ({0})", clsNo));
                    }
                    else {
                        lstSqlCondition.Add("b.item_clsno LIKE @item_clsno");                        
                    }
                    
                }
            }
            if (conditions.ContainsKey("item_brand"))
            {
                string itemBrand = conditions["item_brand"].ToString().Trim();
                if (itemBrand.Length > 0)
                {
                    if (useShộpChoose)
                    {
                        //多选
                        string[] arritemBrand = itemBrand.Split(';');
                        // Brands are split and quoted the same way as classes.
                        itemBrand = string.Join(",", arritemBrand.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        lstSqlCondition.Add(string.Format("b.item_brand IN ({0})", itemBrand));
                    }
                    else {
                        lstSqlCondition.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }

            //权限
            if (this.UsePriceDataAuthorization())
            {
                // When price data authorization is on, CheckDataGrant decides access. A Value
                // right adds its text as a list of two-character class prefixes, any other right
                // type adds nothing, and a failed check ends the method with access denied.
                DataRightType dataRightType = default(DataRightType);
                string dataRightGod = null;
                bool dataIdFlag = CheckDataGrant(currentOperId, out dataRightType, out dataRightGod);

                if (dataIdFlag)
                {
                    if (dataRightType == DataRightType.Value)
                    {
                        lstSqlCondition.Add(string.Format("LEFT(b.item_clsno, 2) IN ({0})",dataRightGod));
                    }
                }
                else
                {
                    lstSqlCondition.Clear();
                    hasDataGrant = false;
                    return lstSqlCondition;
                }
            }

            // Exact match is used when exactFields lists branch_clsno, otherwise a prefix match.
            // No matching branch denies access rather than showing all branches.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                List<string> exactFields = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactFields = conditions["exactFields"].ToObject<List<string>>();
                }

                if (branches == null)
                {
                    branches = GetBranchInfo();
                }

                string clsNo = conditions["branch_clsno"].ToString().Trim();
                IList<string> filterBrancheNos = new List<string>();
                if (exactFields.Contains("branch_clsno"))
                {
                    filterBrancheNos = branches.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                }
                else
                {
                    filterBrancheNos = branches.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                }
                if (filterBrancheNos.Count == 0)
                {
                    lstSqlCondition.Clear();
                    hasDataGrant = false;
                    return lstSqlCondition;
                }
                else
                {
                    grantBranchList.AddRange(filterBrancheNos);
                }
            }

            // Trade type results are intersected with any branch-class result; an empty
            // intersection denies access.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                if (branches == null)
                {
                    branches = GetBranchInfo();
                }

                string tradeType = conditions["divOrganizationType"].ToString().Trim();
                List<string> branchNo = branches.Where(b => b.trade_type == tradeType).Select(b => b.branch_no).ToList();
                if (branchNo.Count == 0)
                {
                    lstSqlCondition.Clear();
                    hasDataGrant = false;
                    return lstSqlCondition;
                }
                else
                {
                    grantBranchList = (grantBranchList.Count == 0) ? branchNo : grantBranchList.Intersect(branchNo).ToList();
                    if (grantBranchList.Count == 0)
                    {
                        lstSqlCondition.Clear();
                        hasDataGrant = false;
                        return lstSqlCondition;
                    }
                }
            }

            // A null list applies no restriction, while an empty one denies access. Otherwise it
            // is intersected with the branches chosen so far, e.g. {0101,0102} with {0102,0103}
            // leaves 0102.
            List<string> filterBranchList = GetGrantBranchList(currentOperId, currentBranchNo,
                isAreaLogin, currentAreaNo);
            if (filterBranchList != null)
            {
                if (filterBranchList.Count == 0)
                {
                    lstSqlCondition.Clear();
                    hasDataGrant = false;
                    return lstSqlCondition;
                }
                else
                {
                    grantBranchList = (grantBranchList.Count == 0) ? filterBranchList :
                        grantBranchList.Intersect(filterBranchList).ToList();
                    if (grantBranchList.Count == 0)
                    {
                        lstSqlCondition.Clear();
                        hasDataGrant = false;
                        return lstSqlCondition;
                    }
                }
            }

            // The IN list is added only when some branch filter applied. It compares the first
            // four characters of a.branch_no, so longer branch numbers starting with a listed one
            // match too.
            if (grantBranchList.Count > 0)
            {
                string branchNos = string.Join(",", grantBranchList.Select(b => string.Format("'{0}'", b)));
                lstSqlCondition.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", branchNos));
            }
            return lstSqlCondition;
        }

        /// <summary>
        /// Reads only four-character branch numbers, the same length LEFT(a.branch_no, 4) compares
        /// against. Values are trimmed so that trailing spaces don't break exact or prefix matches.
        /// </summary>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            List<t_bd_branch_info> branches = new List<t_bd_branch_info>();

            string strSql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            // An empty parameter array is passed because the query has no placeholders. A null or
            // empty table yields an empty list, which makes either branch filter deny access.
            using (DataTable dt = ((DbContext)Repository).Database.SqlQueryForDatatable(strSql, CommandType.Text, new SqlParameter[0]))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        t_bd_branch_info b = new t_bd_branch_info();
                        b.branch_no = row["branch_no"].ToString().Trim();
                        b.branch_clsno = row["branch_clsno"].ToString().Trim();
                        b.trade_type = row["trade_type"].ToString().Trim();
                        branches.Add(b);
                    }
                }
            }

            return branches;
        }
        #endregion
        #endregion
    }
}
