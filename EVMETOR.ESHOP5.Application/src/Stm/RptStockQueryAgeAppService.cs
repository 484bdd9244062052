/*
 * Builds the SQL for a stock report that groups stock by the item's age group, with each group's
 * share of total cost and sale value. GetSqlString first asks GetSqlCondtions for WHERE fragments,
 * which also reports through a ref flag whether any branch is left visible to the operator. If one
 * is, it runs a totals query with the parameters from GetParams, then writes those totals as
 * literals into a second, grouped query, whose text it returns. GetParams must supply a parameter
 * for every "@name" placeholder that GetSqlCondtions emits, since both read the same condition
 * keys. GetBranchInfo loads four-character branches for the branch-class filter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 年龄段库存查询
    /// </summary>
    public class RptStockQueryAgeAppService : BaseReportAppService<RptStockQueryAgeDTO>
    {
        /// <summary>
        /// Returns the grouped query text but also runs the totals query itself through Repository.
        /// The same condition list feeds both queries, so the group shares add up to about 1 across
        /// all rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
               string currentOperId,
               string currentBranchNo,
               string currentBranchTradeType,
               bool isAreaLogin,
               string currentAreaNo)
        {
            // The totals stay 0 when there is no data grant or when the totals query returns no
            // row, which turns both share columns into the constant 0 below.
            decimal totalCostAmt = 0;
            decimal totalSaleAmt = 0;

            bool hasDataGrant = true;
            // The stock right only changes the quantity column; cost and sale amounts are still
            // returned without it.
            bool stockRight = this.GrantSrv.HasStockRight(currentOperId);
            // hasDataGrant starts true and is set false, along with an empty list, when branch
            // class or grants leave no visible branch.
            List<string> sqlCondtions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref hasDataGrant);
            StringBuilder builder = new StringBuilder();

            if (hasDataGrant)
            {
                // Uses the same joins as the inner grouped query below, so the totals cover
                // exactly the rows the groups split up. Branch price is joined on the first four
                // characters of a.branch_no, matching the four-character codes used for branch
                // filtering.
                builder.Append("SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt, SUM(a.stock_qty * c.sale_price) AS sale_amt\r\n");
                builder.Append("FROM t_im_branch_stock a WITH(NOLOCK)\r\n");
                builder.Append("INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n");
                builder.Append("LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no\r\n");

                // The first fragment opens with WHERE and every later one with AND; an empty list
                // writes no WHERE at all, so every stock row is summed.
                string key = "WHERE";
                for (int i = 0; i < sqlCondtions.Count; i++)
                {
                    builder.AppendFormat("{0} {1}{2}", key, sqlCondtions[i], Environment.NewLine);
                    key = "AND";
                }

                // Passes the same parameters the grouped query will need, so each "@name"
                // placeholder in the fragments has a value.
                using (DataTable sumTable = Repository.Database.SqlQueryForDatatable(builder.ToString(), CommandType.Text, GetParams(conditions, null).ToArray()))
                {
                    if (sumTable != null && sumTable.Rows.Count > 0)
                    {
                        // Get is given 0.00M as its default for the column values.
                        totalCostAmt = sumTable.Rows[0]["cost_amt"].Get(0.00M);
                        totalSaleAmt = sumTable.Rows[0]["sale_amt"].Get(0.00M);
                    }
                }
            }

            // The builder is reused, so the totals text must be cleared before the grouped query
            // is written.
            builder.Clear();

            // Without the stock right, quantity becomes a constant zero under the same column
            // name, so the DTO still binds.
            builder.AppendFormat("SELECT a.age_id, {0}, a.stock_cost_amt, a.stock_sale_amt, b.age_name",
                stockRight ? "a.stock_qty" : "0.00 AS stock_qty");
            // The total is written into the SQL as a literal with two decimals. For example, a
            // cost total of 12345.678 becomes "/ 12345.68", so a group worth 1234.57 gets a share
            // of about 0.1. A total that rounds to zero writes a constant 0 instead, which avoids a
            // divide-by-zero in SQL.
            if (Math.Round(totalCostAmt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                builder.AppendFormat(", a.stock_cost_amt / {0:F2} AS stock_cost_per", totalCostAmt);
            }
            else
            {
                builder.Append(", 0.00 AS stock_cost_per");
            }

            // The sale total follows the same rounding rule as the cost total above.
            if (Math.Round(totalSaleAmt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                builder.AppendFormat(", a.stock_sale_amt / {0:F2} AS stock_sale_per", totalSaleAmt);
            }
            else
            {
                builder.Append(", 0.00 AS stock_sale_per");
            }

            // The inner query sums per b.age_id, the item's age group; the outer query adds the
            // group name, and groups with no row in t_bd_age_group keep a null age_name.
            builder.Append("\r\nFROM (\r\n  SELECT b.age_id, SUM(a.stock_qty) AS stock_qty,\r\n");
            builder.Append("  SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt,\r\n");
            builder.Append("  SUM(a.stock_qty * c.sale_price) AS stock_sale_amt\r\n");
            builder.Append("  FROM t_im_branch_stock a WITH(NOLOCK)\r\n");
            builder.Append("  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n");
            builder.Append("  LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no\r\n");

            // Reuses the conditions that produced the totals, so the per-group rows and the totals
            // cover the same stock.
            if (hasDataGrant)
            {
                string key = "WHERE";
                for (int i = 0; i < sqlCondtions.Count; i++)
                {
                    builder.AppendFormat("{0} {1}{2}", key, sqlCondtions[i], Environment.NewLine);
                    key = "AND";
                }
            }
            else
            {
                // With no grant, WHERE 1 = 2 keeps the SQL valid but yields no rows, so the report
                // is empty rather than unfiltered; GROUP BY follows on the same line after the
                // space.
                builder.Append("WHERE 1 = 2 ");
            }

            // Closes the subquery as alias a, which the outer select list refers to.
            builder.Append("GROUP BY b.age_id\r\n) a\r\n");
            builder.Append("LEFT JOIN t_bd_age_group b WITH(NOLOCK) ON a.age_id = b.age_id\r\n");
            return builder.ToString();
        }

        /// <summary>
        /// Returns a select list that sums quantity and the two amounts; the share columns are not
        /// in it.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt, SUM(stock_sale_amt) AS stock_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "age_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }

            // The class and brand parameters are added whatever the multi-select setting is; in
            // multi-select mode the SQL holds an IN list and no matching placeholder.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            FilterExactQueryFields(conditions, ps);
            return ps;
        }
        /// <summary>
        /// Returns fragments to be joined with AND. An empty list with hasDataGrant still true
        /// means no filter; an empty list with it false means no branch is visible. Each early
        /// return clears every fragment built so far.
        /// </summary>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions,
              string currentOperId,
              string currentBranchNo,
              string currentBranchTradeType,
              bool isAreaLogin,
              string currentAreaNo,
              ref bool hasDataGrant)
        {
            // When the system setting is "1", class and brand accept several semicolon-separated
            // values as an exact IN list; the default "0" keeps a single prefix LIKE.
            bool stockQueryChgToMany = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";
            List<t_bd_branch_info> allBranchList = null;
            List<string> fixBranchList = new List<string>();
            List<string> datas = new List<string>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                datas.Add("a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                datas.Add("a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                datas.Add("b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                datas.Add("b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                datas.Add("b.item_rem LIKE @item_rem");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                datas.Add("b.item_supcust LIKE @item_supcust");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                datas.Add("b.item_name LIKE @item_name");
            }

            // The bound is parsed as a decimal and written into the SQL as a literal; text that
            // does not parse adds no filter. For example "10" gives "a.stock_qty > 10", a strict
            // bound.
            if (conditions.ContainsKey("stock_more"))
            {
                string stockMore = conditions["stock_more"]?.ToString().Trim();
                if (stockMore.Length > 0)
                {
                    decimal stockMoreQty = 0;
                    if (decimal.TryParse(stockMore, out stockMoreQty))
                    {
                        datas.Add($"a.stock_qty > {stockMoreQty}");
                    }
                }
            }

            if (conditions.ContainsKey("stock_less"))
            {
                string stockLess = conditions["stock_less"]?.ToString().Trim();
                if (stockLess.Length > 0)
                {
                    decimal stockLessQty = 0;
                    if (decimal.TryParse(stockLess, out stockLessQty))
                    {
                        datas.Add($"a.stock_qty < {stockLessQty}");
                    }
                }
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                datas.Add("c.counter_id = @counter_id");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                datas.Add("b.year_no LIKE @year_no");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                datas.Add("b.season_no = @season_id");
            }
            // Keeps any nonzero quantity, negative stock included.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                datas.Add("a.stock_qty <> 0");
            }
            // Applies only when obsolete_item is present and false. Because c comes from a LEFT
            // JOIN, a NULL sale_flag fails "<> '2'", so items with no branch price row are dropped
            // too.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                datas.Add("c.sale_flag <> '2'");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // The item's date is formatted with style 23 (yyyy-mm-dd) and compared for
                // equality, so only a full date string of that form matches.
                datas.Add("CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year");
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                datas.Add("b.fabric_no = @fabric_no");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                datas.Add("b.price_property = @price_property");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                datas.Add("b.age_id = @age_id");
            }
            if (conditions.ContainsKey("item_clsno"))
            { //商品分类
                string itemClsno = conditions["item_clsno"].ToString().Trim();
                if (itemClsno.Length > 0)
                {
                    if (stockQueryChgToMany)
                    {
                        // For example "A1;B2" gives "b.item_clsno IN ('A1','B2')", with any single
                        // quote doubled; the match is exact, unlike the prefix LIKE of the other
                        // branch.
                        string[] itemClsArr = itemClsno.Split(';');
                        itemClsno = string.Join(",", itemClsArr.Select(c => $"'{c.Replace("'", "''")}'"));
                        datas.Add($"b.item_clsno IN ({itemClsno})");
                    }
                    else
                    {
                        datas.Add($"b.item_clsno LIKE @item_clsno");
                    }
                }
            }
            if (conditions.ContainsKey("item_brand"))
            { //品牌
                string itemBrand = conditions["item_brand"].ToString().Trim();
                if (itemBrand.Length > 0)
                {
                    if (stockQueryChgToMany)
                    {
                        string[] itemBrandArr = itemBrand.Split(';');
                        itemBrand = string.Join(",", itemBrandArr.Select(c => $"'{c.Replace("'", "''")}'"));
                        datas.Add($"b.item_brand IN ({itemBrand})");
                    }
                    else
                    {
                        datas.Add($"b.item_brand LIKE @item_brand");
                    }
                }
            }

            // With "branch_clsno" in exactFields the branch class must match exactly; otherwise it
            // is a prefix match on branch_clsno.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                List<string> exactFields = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactFields = conditions["exactFields"].ToObject<List<string>>();
                }
                if (allBranchList == null)
                {
                    allBranchList = GetBranchInfo();
                }

                string clsNo = conditions["branch_clsno"].ToString().Trim();
                List<string> branchs = new List<string>();
                if (exactFields.Contains("branch_clsno"))
                {
                    branchs = allBranchList.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                }
                else
                {
                    branchs = allBranchList.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                }

                // No branch in the class means no data, so the method stops here with hasDataGrant
                // false.
                if (branchs.Count == 0)
                {
                    datas.Clear();
                    hasDataGrant = false;
                    return datas;
                }
                else
                {
                    fixBranchList.AddRange(branchs);
                }
            }

            // A null list skips the grant step and leaves branches unrestricted by grants; an
            // empty list means the operator may see no branch.
            List<string> grantBranchList = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);


            if (grantBranchList != null)
            {
                if (grantBranchList.Count == 0)
                {
                    datas.Clear();
                    hasDataGrant = false;
                    return datas;
                }
                    //如果有店组指定，并且有权限指定，有交集
                    fixBranchList = fixBranchList.Count == 0 ? grantBranchList : fixBranchList.Intersect(grantBranchList).ToList();

                
                // For example class branches {0101, 0102} and granted {0102, 0103} intersect to
                // {0102}; an empty intersection means no data.
                if (fixBranchList.Count == 0)
                {
                    datas.Clear();
                    hasDataGrant = false;
                    return datas;
                }
            }

            // With neither a branch class nor a grant list, no branch filter is added. Codes are
            // compared with the first four characters of a.branch_no, so longer branch numbers
            // under a four-character code are included.
            if (fixBranchList.Count > 0)
            {
                string branch = string.Join(",", fixBranchList.Select(b => $"'{b}'"));
                datas.Add($"LEFT(a.branch_no, 4) IN ({branch})");
            }

            return datas;
        }
        /// <summary>
        /// 获取门店信息
        /// </summary>
        /// <returns></returns>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            List<t_bd_branch_info> branchs = new List<t_bd_branch_info>();
            // Only branch numbers exactly four characters long are loaded, and each field is
            // trimmed, so class matching works on trimmed codes.
            string sqlString = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (DataTable table = Repository.Database.SqlQueryForDatatable(sqlString, CommandType.Text))
            {
                if (table != null && table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        t_bd_branch_info item = new t_bd_branch_info();
                        item.branch_no = row["branch_no"].ToString().Trim();
                        item.branch_clsno = row["branch_clsno"].ToString().Trim();
                        item.trade_type = row["trade_type"].ToString().Trim();
                        branchs.Add(item);
                    }
                }
            }
            return branchs;
        }
    }

    /// <summary>
    /// Property names match the SQL column aliases. The share columns hold fractions such as 0.1
    /// for a tenth, not percentages.
    /// </summary>
    public class RptStockQueryAgeDTO: BaseReportDTO
    {
        public string age_id { get; set; }
        public string age_name { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? stock_cost_amt { get; set; }
        public decimal? stock_sale_amt { get; set; }
        public decimal? stock_cost_per { get; set; }
        public decimal? stock_sale_per { get; set; }
    }

}
