/*
 * Builds the SQL for a stock report grouped by item season: each season's stock quantity, cost
 * amount and retail amount, and its share of the overall totals. GetSqlString first asks
 * GetSqlCondtions for a list of WHERE fragments. That method also clears data access through its
 * ref flag when the branch class or the operator's granted branches leave no branch to see. With
 * access, the same fragments filter a totals query that runs at once, and then the grouped query
 * whose text is returned; without access, the grouped query gets an always-false filter. GetParams
 * builds the SqlParameter values for the @ names those fragments use, so the two methods must be
 * changed together.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using System.Data;


namespace EVMETOR.ESHOP5.Application.Stm
{
    /* 库存查询-季节查询：季节已删除，仍需查询显示，使用left join */
   public class RptStockQuerySeasonAppService : BaseReportAppService<RptStockQuerySeasonDTO>
       {
        /// <summary>
        /// Returns the grouped season query, but first reads from the database the totals that the
        /// share columns need, so each call runs one query before returning. Condition fragments
        /// use the aliases a (branch stock), b (item info) and c (branch price), and both FROM
        /// clauses below define them identically, so one fragment list serves both.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // These stay zero when there is no data access, which makes both share columns 0.00.
            decimal totalCostAmt = 0.0m, totalSaleAmt = 0.0m;
            bool hasDataGrant = true;
            // This only hides the quantity column; cost and retail amounts are still selected.
            bool hasStockRight = this.GrantSrv.HasStockRight(currentOperId); //判断是否有查询库存数量的权限
            // The filters are computed once here; hasDataGrant comes back false, with an empty
            // list, when the branch filters leave no branch.
            List<string> sqlConditions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref hasDataGrant);
            StringBuilder sbSql = new StringBuilder();

            // Without data access the totals query is skipped, because its condition list has been
            // cleared and it would total all stock. Prices are matched on the first four
            // characters of the stock branch number; a stock row with no price row gives a NULL
            // retail product, which SUM ignores.
            if (hasDataGrant)
            {
                //先计算总成本金额及总零售金额
                sbSql.Append(@"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt, SUM(a.stock_qty * c.sale_price) AS sale_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no
");
                // The first fragment opens with WHERE and each later one with AND; an empty list
                // writes no WHERE and totals all stock.
                string whereStr = "WHERE";
                for (int cond_idx = 0; cond_idx < sqlConditions.Count; cond_idx++)
                {
                    sbSql.AppendFormat("{0} {1}{2}", whereStr, sqlConditions[cond_idx], Environment.NewLine);
                    whereStr = "AND";
                }

                // The parameters are built from the same conditions dictionary as the fragments,
                // so the @ names used in the fragments have values.
                using (DataTable dt = Repository.Database.SqlQueryForDatatable(sbSql.ToString(), CommandType.Text, GetParams(conditions).ToArray()))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Only the first row is read, because SUM without GROUP BY returns a
                        // single row.
                        totalCostAmt = Converter.Get<decimal>(dt.Rows[0]["cost_amt"], 0.0m);
                        totalSaleAmt = Converter.Get<decimal>(dt.Rows[0]["sale_amt"], 0.0m);
                    }
                }
            }
            // The grouped query reuses the builder, so the totals SQL must be cleared first.
            sbSql.Clear();
            // season_no is exposed as season_id, which matches the DTO property and the column
            // that GetDefaultSort names.
            sbSql.AppendFormat("SELECT a.season_no AS season_id, {0}, a.stock_cost_amt, a.stock_sale_amt, b.season_name", hasStockRight ? "a.stock_qty" : "0.00 AS stock_qty");
            // Testing for zero keeps the division out of SQL. With no stock, or totals that net to
            // zero at two decimals, the share is reported as 0.00.
            if (Math.Round(totalCostAmt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                // The share is a fraction, not a percentage, and the total is written into the SQL
                // as a literal rounded to two decimals. For example, a season cost of 300 against
                // a total of 1199.996 gives 300 / 1200.00 = 0.25.
                sbSql.AppendFormat(", a.stock_cost_amt / {0:F2} AS stock_cost_per", totalCostAmt);
            }
            else
            {
                sbSql.Append(", 0.00 AS stock_cost_per");
            }
            if (Math.Round(totalSaleAmt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                // Retail uses the same form: a season retail amount of 25 against a total of 200
                // gives 25 / 200.00 = 0.125.
                sbSql.AppendFormat(", a.stock_sale_amt / {0:F2} AS stock_sale_per", totalSaleAmt);
            }
            else
            {
                sbSql.Append(", 0.00 AS stock_sale_per");
            }
            // The inner query sums per item season before the outer join, so every filter applies
            // to individual branch stock rows and not to the season totals.
            sbSql.Append(@"
FROM (
  SELECT b.season_no, SUM(a.stock_qty) AS stock_qty,
  SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt,
  SUM(a.stock_qty * c.sale_price) AS stock_sale_amt
  FROM t_im_branch_stock a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
  LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no
");
            // The fragments and joining words are the same as in the totals query, so the share
            // denominators cover exactly the rows grouped here.
            if (hasDataGrant)
            {
                string whereStr = "WHERE";
                for (int cond_idx = 0; cond_idx < sqlConditions.Count; cond_idx++)
                {
                    sbSql.AppendFormat("{0} {1}{2}", whereStr, sqlConditions[cond_idx], Environment.NewLine);
                    whereStr = "AND";
                }
            }
            else
            {
                // Without data access the query keeps its shape and columns but returns no rows.
                sbSql.Append("WHERE 1 = 2 ");
            }
            // Items with a NULL season_no form one group whose season_id is NULL.
            sbSql.Append(@"GROUP BY b.season_no
) a
LEFT JOIN t_bd_season_code b WITH(NOLOCK) ON a.season_no = b.season_id
");
            return sbSql.ToString();
        }

        /// <summary>
        /// This is the aggregate list for a summary row over the returned columns; the share
        /// columns are left out.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt, SUM(stock_sale_amt) AS stock_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "season_id";
        }

        /// <summary>
        /// Builds values for the @ names that GetSqlCondtions writes, using the same key and blank
        /// tests. LIKE filters get a trailing % for prefix matching; for example, an item_no of
        /// "A10 " becomes "A10%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }            
            // The rm_counter key is bound as @counter_id to match the c.counter_id fragment;
            // fabric_id and pricefea_id are likewise renamed to @fabric_no and @price_property.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // There is no % here: online_year is compared for equality against a yyyy-mm-dd date
            // string. season_id, fabric_id, pricefea_id and age_id below are also exact.
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            // This runs after every parameter above has been added, so it receives the full list.
            FilterExactQueryFields(conditions, paras);
            return paras;
        }

        /// <summary>
        /// 获取统计语句中的条件列表（此方法与GetParams共享条件，方便修改sql语句时影响参数列表）
        /// </summary>
        /// <param name="conditions">接口传入的参数</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前店铺</param>
        /// <param name="currentBranchTradeType">当前店铺经营类型</param>
        /// <param name="isAreaLogin">是否区域统计</param>
        /// <param name="currentAreaNo">当前区域</param>
        /// <param name="hasDataGrant">返回值指明是否有数据权限(即sql语句中是否有过滤掉所有数据的条件，由于权限配置问题而导致统计结果为空)</param>
        /// <returns></returns>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            // Multi-select for item class and brand is on only when this system setting equals
            // "1"; when it has no value, "0" is used and prefix LIKE applies.
            bool multiSel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";
            List<t_bd_branch_info> branchList = null;

            // checkConditions collects the four-character branch numbers that the branch filters
            // allow; it ends as one IN list on the stock branch prefix.
            List<string> checkConditions = new List<string>();
            List<string> sqlConditions = new List<string>();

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
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.item_rem LIKE @item_rem");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.item_supcust LIKE @item_supcust");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.item_name LIKE @item_name");
            }
            // A non-numeric bound is ignored. A parsed value is written as a literal and applies
            // to each branch stock row before grouping; for example, "5" gives a.stock_qty > 5.
            if (conditions.ContainsKey("stock_more"))
            {
                string value = conditions["stock_more"].ToString().Trim();
                if (value.Length > 0)
                {
                    decimal val = 0.0m;
                    if (decimal.TryParse(value, out val))
                    {
                        sqlConditions.Add(string.Format("a.stock_qty > {0}", val));
                    }
                }
            }
            if (conditions.ContainsKey("stock_less"))
            {
                string value = conditions["stock_less"].ToString().Trim();
                if (value.Length > 0)
                {
                    decimal val = 0.0m;
                    if (decimal.TryParse(value, out val))
                    {
                        sqlConditions.Add(string.Format("a.stock_qty < {0}", val));
                    }
                }
            }
            // c is the LEFT JOINed price row, so a stock row with no price row for its branch
            // prefix fails this test and the sale_flag test below.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("c.counter_id = @counter_id");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.year_no LIKE @year_no");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlConditions.Add("b.season_no = @season_id");
            }
            // When the flag is present and true, zero-stock rows are dropped; negative stock is
            // kept.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sqlConditions.Add("a.stock_qty <> 0");
            }
            // This applies only when the flag is present and false.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                sqlConditions.Add("c.sale_flag <> '2'");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 23 renders the date as yyyy-mm-dd, so the parameter must be a full date in
                // that form; it is compared exactly.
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

            // In multi-select mode the value is split on ';' and each part is quoted, with single
            // quotes doubled, for exact matching; for example, "01;02" gives b.item_clsno IN
            // ('01','02'). Otherwise the filter is a prefix LIKE on @item_clsno.
            if (conditions.ContainsKey("item_clsno"))
            {
                string value = conditions["item_clsno"].ToString().Trim();
                if (value.Length > 0)
                {
                    if (multiSel)
                    {
                        string[] tmpArr = value.Split(';');
                        value = string.Join(",", tmpArr.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlConditions.Add(string.Format("b.item_clsno IN ({0})", value));
                    }
                    else
                    {
                        sqlConditions.Add("b.item_clsno LIKE @item_clsno");
                    }
                }
            }
            // Brand is handled the same way as item class, on b.item_brand.
            if (conditions.ContainsKey("item_brand"))
            {
                string value = conditions["item_brand"].ToString().Trim();
                if (value.Length > 0)
                {
                    if (multiSel)
                    {
                        string[] tmpArr = value.Split(';');
                        value = string.Join(",", tmpArr.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlConditions.Add(string.Format("b.item_brand IN ({0})", value));
                    }
                    else
                    {
                        sqlConditions.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }
            // A branch class filter is turned into branch numbers in memory and is prefix matched
            // unless exactFields lists branch_clsno; for example, class "01" matches classes "01"
            // and "0102".
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                List<string> exactFields = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactFields = conditions["exactFields"].ToObject<List<string>>();
                }
                if (branchList == null)
                {
                    branchList = GetBranchInfo();
                }
                string clsNo = conditions["branch_clsno"].ToString().Trim();
                List<string> tmpBranchList = new List<string>();
                if (exactFields.Contains("branch_clsno")) //精确匹配
                {
                    tmpBranchList = branchList.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                }
                else
                {
                    tmpBranchList = branchList.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                }
                // When no branch has the class, there is no data: the list is cleared and the flag
                // tells GetSqlString to filter out every row.
                if (tmpBranchList.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
                checkConditions.AddRange(tmpBranchList);
            }
            //权限店铺范围
            List<string> grantBranchs = this.GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // A null grant list applies no branch restriction, while an empty one means no data.
            if (grantBranchs != null)
            {
                if (grantBranchs.Count == 0) //返回空列表后面补一个1 = 2
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
                //权限店铺与查询条件取交集
                checkConditions = (checkConditions.Count == 0) ? grantBranchs : checkConditions.Intersect(grantBranchs).ToList();
                if (checkConditions.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
            }
            // This list is empty only when there was no class filter and the grant list was null;
            // in that case no branch IN fragment is added.
            if (checkConditions.Count > 0)
            {
                // The list is matched against the first four characters of the stock branch
                // number, for example LEFT(a.branch_no, 4) IN ('0002').
                string allValues = string.Join(",", checkConditions.Select(b => string.Format("'{0}'", b)));
                sqlConditions.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", allValues));
            }

            return sqlConditions;
        }

        /// <summary>
        /// Loads the branches whose number is four characters long, trimmed, for the class lookup.
        /// An empty or missing result gives an empty list, which makes any branch class filter
        /// remove all data.
        /// </summary>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            //仅取出门店信息
            List<t_bd_branch_info> branchInfos = new List<t_bd_branch_info>();
            string sql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (DataTable resultDataTable = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text))
            {
                if (resultDataTable != null && resultDataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in resultDataTable.Rows)
                    {
                        t_bd_branch_info info = new t_bd_branch_info();
                        info.branch_no = dr["branch_no"].ToString().Trim();
                        info.branch_clsno = dr["branch_clsno"].ToString().Trim();
                        info.trade_type = dr["trade_type"].ToString().Trim();
                        branchInfos.Add(info);
                    }
                }
            }
            return branchInfos;
        }
    }
}
