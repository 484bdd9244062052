/*
 * Builds the SQL for a stock report that groups stock by the item's price feature, with each
 * group's share of total cost and total sale value. GetSqlString first calls GetSqlCondtions to
 * get the WHERE fragments and a data-grant flag, then runs a totals query with the parameters from
 * GetParams. It then writes the grouped query, embedding those totals as literal divisors.
 * GetParams must add exactly the named parameters that GetSqlCondtions references, because both
 * test the same condition keys. GetBranchInfo loads the four-character branches that the
 * branch-class filter selects from, and the two small overrides give the sum columns and the
 * default sort field.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存价格区间查询
    /// </summary>
    public class RptStockQueryPriceFeatureAppService : BaseReportAppService<RptStockQueryPriceFeatureDTO>
    {
        /// <summary>
        /// 获取这次查询SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both totals stay at zero when the totals query is skipped or gives no row, and a
            // zero total makes the share columns below come out as a literal 0.00.
            decimal totalCostAmt = 0;
            decimal totalSaleAmt = 0;
            // Starts true and is cleared through the ref argument by GetSqlCondtions whenever the
            // branch filters leave no branch to report on.
            bool hasDataGrant = true;

            // 判断员工是否有库存价值查询权限
            bool hasStockRight = GrantSrv.HasStockRight(currentOperId);

            // 获取查询条件
            List<string> sqlConditions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType
                , isAreaLogin, currentAreaNo, ref hasDataGrant);

            // The same builder serves both queries: first the totals query, then, after the Clear
            // call further down, the grouped report query that is returned.
            StringBuilder sbSql = new StringBuilder();

            // Without a data grant the totals query is not run at all, so both totals remain 0.
            if (hasDataGrant)
            {
                // Sale price comes from the branch price row whose branch_no equals the first four
                // characters of the stock branch, so sub-branch stock is priced by its
                // four-character parent. An item with no price row gives a NULL product, which SUM
                // ignores.
                sbSql.Append("SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt, SUM(a.stock_qty * c.sale_price) AS sale_amt" + Environment.NewLine
                    + "FROM t_im_branch_stock a WITH(NOLOCK)" + Environment.NewLine
                    + "INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no" + Environment.NewLine
                    + "LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no" + Environment.NewLine);

                // The first fragment is prefixed with WHERE and every later one with AND; an empty
                // list produces no WHERE clause, so all stock rows are summed.
                string condHead = "WHERE";
                for (int sqlCondIdx = 0; sqlCondIdx < sqlConditions.Count; sqlCondIdx++)
                {
                    sbSql.AppendFormat("{0} {1}{2}", condHead, sqlConditions[sqlCondIdx], Environment.NewLine);
                    condHead = "AND";
                }
                // The parameter list comes from GetParams with the same conditions, so every @name
                // placeholder written by GetSqlCondtions has a matching value.
                using (var table = Repository.Database.SqlQueryForDatatable(sbSql.ToString(), System.Data.CommandType.Text, GetParams(conditions).ToArray()))
                {
                    if (table != null && table.Rows.Count > 0)
                    {
                        // A SUM over no matching rows still returns one row holding NULL, so the
                        // row check passes; the 0 passed here is the default given to
                        // Converter.Get.
                        totalCostAmt = EVMETOR.ESHOP5.Common.Converter.Get<decimal>(table.Rows[0]["cost_amt"], 0);
                        totalSaleAmt = EVMETOR.ESHOP5.Common.Converter.Get<decimal>(table.Rows[0]["sale_amt"], 0);
                    }
                }
            }

            sbSql.Clear();
            // Without the stock-value right, the quantity column is replaced by a literal 0.00
            // under the same alias, so the result columns and the DTO mapping stay the same.
            sbSql.AppendFormat("SELECT a.price_property AS price_feature_id, {0}, a.stock_cost_amt, a.stock_sale_amt, b.price_feature_name"
                , hasStockRight ? "a.stock_qty" : "0.00 AS stock_qty");
            // A total that rounds to zero would make the SQL divide by zero, so the share is fixed at 0.00
            // instead; this also covers the case where the totals query was skipped or returned no
            // row.
            if (Math.Round(totalCostAmt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                // The total is written into the SQL as a two-decimal literal, and the share is a
                // fraction, not a percent. For example, a total of 12345.678 becomes "/ 12345.68",
                // and a group cost of 6172.84 gives about 0.5.
                sbSql.AppendFormat(", a.stock_cost_amt / {0:F2} AS stock_cost_per", totalCostAmt);
            }
            else
            {
                // Keeps the stock_cost_per column present, with a zero share, when there is no
                // usable total.
                sbSql.Append(", 0.00 AS stock_cost_per");
            }
            if (Math.Round(totalSaleAmt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                // Works like the cost share. The sale total is rounded to two decimals in the
                // literal, so the group shares may sum to slightly off 1.
                sbSql.AppendFormat(", a.stock_sale_amt / {0:F2} AS stock_sale_per", totalSaleAmt);
            }
            else
            {
                sbSql.Append(", 0.00 AS stock_sale_per");
            }
            // The inner query repeats the joins and filters of the totals query but groups by
            // price_property, so the group amounts add up to the totals used as divisors.
            sbSql.Append(Environment.NewLine
                + "FROM (" + Environment.NewLine
                + "  SELECT b.price_property, SUM(a.stock_qty) AS stock_qty," + Environment.NewLine
                + "  SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt," + Environment.NewLine
                + "  SUM(a.stock_qty * c.sale_price) AS stock_sale_amt" + Environment.NewLine
                + "  FROM t_im_branch_stock a WITH(NOLOCK)" + Environment.NewLine
                + "  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no" + Environment.NewLine
                + "  LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no" + Environment.NewLine);
            // The same condition list is applied here, so each group is filtered exactly like the
            // totals.
            if (hasDataGrant)
            {
                string condHead = "WHERE";
                for (int sqlCondIdx = 0; sqlCondIdx < sqlConditions.Count; sqlCondIdx++)
                {
                    sbSql.AppendFormat("{0} {1}{2}", condHead, sqlConditions[sqlCondIdx], Environment.NewLine);
                    condHead = "AND";
                }
            }
            else
            {
                // With no grant, this always-false predicate returns no groups while keeping the
                // statement well formed for the GROUP BY and join that follow.
                sbSql.Append("WHERE 1 = 2 ");
            }
            // The LEFT JOIN to the price feature codes keeps groups whose price_property has no
            // code row, including a NULL price_property; those groups get a NULL name.
            sbSql.Append("GROUP BY b.price_property" + Environment.NewLine
                + ") a" + Environment.NewLine
                + "LEFT JOIN t_bd_price_feature_code b WITH(NOLOCK) ON a.price_property = b.price_feature_id" + Environment.NewLine);

            // Only the grouped query is returned; the totals query has already been run and used
            // inside this method.
            return sbSql.ToString();
        }

        /// <summary>
        /// 获取合计SQL语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Sums only the quantity and amount columns; the share columns are left out of this
            // list.
            return "SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt, SUM(stock_sale_amt) AS stock_sale_amt";
        }

        /// <summary>
        /// 返回默认排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Names the price_feature_id alias given to a.price_property in the outer SELECT of
            // the report query.
            return "price_feature_id";
        }

        /// <summary>
        /// 获取参数集合
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            // Each parameter is added under the same key test that GetSqlCondtions uses to write
            // its placeholder. Keep the two lists in step when adding or removing a filter.
            var sqlParams = new List<SqlParameter>();

            // A trailing % turns the LIKE into a prefix match; for example, "0101" becomes "0101%"
            // and matches branch 010101.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The rm_counter key feeds @counter_id, which is compared with = against
                // c.counter_id, so no wildcard is added.
                sqlParams.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Compared for equality with the item date rendered by CONVERT style 23
                // (yyyy-mm-dd), so the value must be a full date string in that form.
                sqlParams.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // The fabric_id key is sent as @fabric_no to match the placeholder name used in
                // the condition.
                sqlParams.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                // The pricefea_id key is sent as @price_property, an exact match on the item's
                // price feature.
                sqlParams.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            // Runs on the complete parameter list, after every filter parameter has been added.
            FilterExactQueryFields(conditions, sqlParams);

            return sqlParams;
        }
        #region 核心方法
        /// <summary>
        /// 获取SQL条件
        /// </summary>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo
            , string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            // When this system setting is "1", item class and brand take semicolon-separated
            // values that become IN lists; if the setting is missing, "0" is used and they stay
            // prefix LIKE matches.
            bool multiSelect = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";
            // Loaded only when a branch class filter is present, by the null check further down.
            List<Entity.t_bd_branch_info> branchInfo = null;

            var sqlConditions = new List<string>();
            var branchList = new List<string>();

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
            // The value is parsed as a decimal and written into the SQL as a number; for example,
            // "10" gives "a.stock_qty > 10". A blank or unparsable value adds no condition.
            if (conditions.ContainsKey("stock_more"))
            {
                string tmpValue = conditions["stock_more"].ToString().Trim();
                if (tmpValue.Length > 0)
                {
                    decimal tmpNumber = 0;
                    if (decimal.TryParse(tmpValue, out tmpNumber))
                    {
                        sqlConditions.Add(string.Format("a.stock_qty > {0}", tmpNumber));
                    }
                }
            }
            if (conditions.ContainsKey("stock_less"))
            {
                string tmpValue = conditions["stock_less"].ToString().Trim();
                if (tmpValue.Length > 0)
                {
                    decimal tmpNumber = 0;
                    if (decimal.TryParse(tmpValue, out tmpNumber))
                    {
                        sqlConditions.Add(string.Format("a.stock_qty < {0}", tmpNumber));
                    }
                }
            }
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
            // When true, rows with zero stock are left out; negative stock is still included.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sqlConditions.Add("a.stock_qty <> 0");
            }
            // The filter applies only when the key is present and false; if the key is absent, no
            // sale_flag filter is added.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                sqlConditions.Add("c.sale_flag <> '2'");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 23 formats the date as yyyy-mm-dd into CHAR(10), giving the string that
                // @online_year is compared with.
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
                string clsNo = conditions["item_clsno"].ToString().Trim();
                if (clsNo.Length > 0)
                {
                    if (multiSelect)
                    {
                        // In multi-select mode, "01;02" becomes "b.item_clsno IN ('01','02')" with
                        // quotes doubled. This is an exact match, unlike the prefix LIKE used
                        // otherwise, so the @item_clsno parameter goes unreferenced.
                        var clsNoArr = clsNo.Split(';');
                        clsNo = string.Join(",", clsNoArr.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlConditions.Add(string.Format("b.item_clsno IN ({0})", clsNo));
                    }
                    else
                    {
                        // In single-select mode this uses the prefix parameter from GetParams, so
                        // "01" matches every class starting with 01.
                        sqlConditions.Add("b.item_clsno LIKE @item_clsno");
                    }
                }
            }
            if (conditions.ContainsKey("item_brand"))
            {
                string brand = conditions["item_brand"].ToString().Trim();
                if (brand.Length > 0)
                {
                    if (multiSelect)
                    {
                        // Brand works like item class: a split on semicolons, quotes doubled, and
                        // an exact IN list instead of a prefix match.
                        var brandArr = brand.Split(';');
                        brand = string.Join(",", brandArr.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        sqlConditions.Add(string.Format("b.item_brand IN ({0})", brand));
                    }
                    else
                    {
                        sqlConditions.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }
            #region 获取分店查询条件后小于4位(小于4位的是专柜)
            // The branch class filter picks four-character branches whose class equals the value
            // when branch_clsno is listed in exactFields, and otherwise those whose class starts
            // with it.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                var exactFieldList = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactFieldList = conditions["exactFields"].ToObject<List<string>>();
                }
                // Lazily loads the branch list, since it is only needed for this filter.
                if (null == branchInfo) branchInfo = GetBranchInfo();
                string clsNo = conditions["branch_clsno"].ToString().Trim();
                var childBranchList = new List<string>();
                if (exactFieldList.Contains("branch_clsno"))
                {
                    childBranchList = branchInfo.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                }
                else
                {
                    childBranchList = branchInfo.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                }
                // No branch in the class means nothing can match. The conditions are cleared and
                // hasDataGrant is set false, so GetSqlString skips the totals and emits WHERE 1 =
                // 2.
                if (childBranchList.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
                branchList.AddRange(childBranchList);
            }
            #endregion
            #region 用户的分店授权
            // The code treats a null list as no grant restriction, and an empty list as no granted
            // branch, which empties the report.
            List<string> grantBranchList = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (grantBranchList != null)
            {
                if (grantBranchList.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
                // Without a class filter, the granted branches are used as they are; otherwise
                // only branches in both lists remain. For example, class {0001,0002} and grant
                // {0002,0003} give {0002}.
                branchList = branchList.Count == 0 ? grantBranchList : branchList.Intersect(grantBranchList).ToList();
                if (branchList.Count == 0)
                {
                    sqlConditions.Clear();
                    hasDataGrant = false;
                    return sqlConditions;
                }
            }
            #endregion
            // The list is empty here only when there was no class filter and the grant list was
            // null, in which case no branch restriction is added.
            if (branchList.Count > 0)
            {
                // Branch numbers are compared with the first four characters of the stock branch,
                // so stock held at longer sub-branch codes under a listed branch is included.
                string branchNoStr = string.Join(",", branchList.Select(b => string.Format("'{0}'", b)));
                sqlConditions.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", branchNoStr));
            }
            return sqlConditions;
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// 获取4位分店列表
        /// </summary>
        private List<Entity.t_bd_branch_info> GetBranchInfo()
        {
            List<Entity.t_bd_branch_info> branchInfo = new List<Entity.t_bd_branch_info>();
            // Only four-character branch numbers are read, matching the LEFT(branch_no, 4)
            // comparisons in the report conditions.
            string sqlStr = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (var table = Repository.Database.SqlQueryForDatatable(sqlStr, System.Data.CommandType.Text))
            {
                if (table != null && table.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow row in table.Rows)
                    {
                        var b = new Entity.t_bd_branch_info();
                        // Values are trimmed so the exact and StartsWith class comparisons are not
                        // affected by padding in fixed-length columns.
                        b.branch_no = row["branch_no"].ToString().Trim();
                        b.branch_clsno = row["branch_clsno"].ToString().Trim();
                        b.trade_type = row["trade_type"].ToString().Trim();

                        branchInfo.Add(b);
                    }
                }
            }
            // Returns an empty list when the table has no four-character branch; a class filter
            // then finds no branches and clears the data grant.
            return branchInfo;
        }
        #endregion
    }
}
