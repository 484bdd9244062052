/*
 * Builds the SQL for a sales analysis grouped by branch and top-level item class, which is the
 * first two characters of item_clsno. Before that SQL is built, two aggregate queries run against
 * the database to get the totals that the sale, profit and stock-cost share columns divide by.
 * GetSqlCondtions supplies one condition list that every query reuses, and GetParams supplies
 * matching SqlParameter lists. _conditionValues is handed to the condition builder and read again
 * in GetParams. GetBranchInfo is passed to that builder as a method rather than as its result.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 按大类销售分析 - 服务类
    /// </summary>
    public class RptSaleAnalysisTopClassAppService : BaseReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// 获取查询报表数据SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // These three totals stay zero when isDateRange comes back false, so every share
            // column below then falls back to a literal 0.00.
            decimal sumSaleAmt = 0;
            decimal sumProfitAmt = 0;
            decimal sumStockCostAmt = 0;

            // 判断当前用户是否有查看库存的权限
            bool isStockRight = this.GrantSrv.HasStockRight(currentOperId);

            // 获取SQL查询条件
            bool isDateRange = true;
            // isDateRange goes to the builder by ref and is read afterwards; when it ends false,
            // the totals are skipped and both subqueries get WHERE 1 = 2, so the report returns no
            // rows.
            List<string> sqlConditions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref isDateRange);

            // 获取汇总总金额
            StringBuilder sbSum = new StringBuilder();
            if (isDateRange)
            {
                sbSum.Append(@"SELECT SUM(a.sale_amt - a.ret_amt) AS sale_amt, SUM((a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS cost_amt
FROM t_rm_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                // The first condition is prefixed with WHERE and each later one with AND; an empty
                // list leaves this total query unfiltered.
                string plus = "WHERE";
                for (int i = 0; i < sqlConditions.Count; i++)
                {
                    sbSum.AppendFormat("{0} {1}{2}", plus, sqlConditions[i], Environment.NewLine);
                    plus = "AND";
                }

                // A fresh parameter list is built for each query, from the same conditions that
                // produced the SQL text.
                using (DataTable dtSum = this.Repository.Database.SqlQueryForDatatable(sbSum.ToString(), System.Data.CommandType.Text, GetParams(conditions, null).ToArray()))
                {
                    if (dtSum != null && dtSum.Rows.Count > 0)
                    {
                        // Profit is the net sale total minus cost; for example, sale_amt 1000 with
                        // cost_amt 700 gives sumProfitAmt 300, and an empty result leaves both
                        // totals at 0.
                        sumSaleAmt = Converter.Get<decimal>(dtSum.Rows[0]["sale_amt"], 0);
                        sumProfitAmt = sumSaleAmt - Converter.Get<decimal>(dtSum.Rows[0]["cost_amt"], 0);
                    }
                }

                // The builder is reused, so it must be cleared, or the stock query would be
                // appended to the sales query text.
                sbSum.Clear();
                sbSum.Append(@"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                plus = "WHERE";
                for (int i = 0; i < sqlConditions.Count; i++)
                {
                    string condition = sqlConditions[i];
                    // Conditions that mention oper_date filter the daily sales rows only, so they
                    // are dropped for the stock balance total.
                    if (condition.Contains("oper_date"))
                    {
                        continue;
                    }

                    sbSum.AppendFormat("{0} {1}{2}", plus, condition, Environment.NewLine);
                    plus = "AND";
                }

                // SUM over no matching rows yields NULL, which is why the result is read as
                // decimal? and sumStockCostAmt then stays 0.
                var resultStockAmt = this.Repository.Database.SqlQuery<decimal?>(sbSum.ToString(), GetParams(conditions, null).ToArray());
                var stockAmt = resultStockAmt.FirstOrDefault();
                if (stockAmt.HasValue)
                {
                    sumStockCostAmt = stockAmt.Value;
                }
            }

            // 获取SQL字符串
            sbSum.Clear();
            // profit_rate divides by net sales only when sale_amt differs from ret_amt; for
            // example, profit 30 on sales 100 less returns 10 gives 30 / 90 ≈ 0.333.
            sbSum.AppendFormat(@"SELECT a.branch_no, a.item_clsno, a.sale_qty, a.sale_amt, a.ret_qty, a.ret_amt, a.giv_qty, a.giv_amt, a.sum_qty, a.sum_amt, a.profit_amt,
b.item_clsname, c.branch_name, c.branch_clsno, d.branch_clsname,
{0} AS stock_qty, ISNULL(e.stock_cost_amt, 0) AS stock_cost_amt,
CASE WHEN a.sale_amt <> a.ret_amt THEN a.profit_amt / (a.sale_amt - a.ret_amt) ELSE 0 END AS profit_rate", isStockRight ? "ISNULL(e.stock_qty, 0)" : "0.00");
            if (sumSaleAmt != 0)
            {
                // The total is written into the SQL as a literal with two decimals; with a total
                // of 1000, a row with sale_amt 300 and ret_amt 50 gets sale_per 250 / 1000.00 =
                // 0.25.
                sbSum.AppendFormat(", (a.sale_amt - a.ret_amt) / {0:F2} AS sale_per", sumSaleAmt);
            }
            else
            {
                sbSum.Append(", 0.00 AS sale_per");
            }

            if (sumProfitAmt != 0)
            {
                sbSum.AppendFormat(", a.profit_amt / {0:F2} AS profit_per", sumProfitAmt);
            }
            else
            {
                sbSum.Append(", 0.00 AS profit_per");
            }

            if (sumStockCostAmt != 0)
            {
                sbSum.AppendFormat(", ISNULL(e.stock_cost_amt, 0) / {0:F2} AS stock_cost_per", sumStockCostAmt);
            }
            else
            {
                sbSum.Append(", 0.00 AS stock_cost_per");
            }

            // Rows are grouped per branch and per first two characters of the class code, so
            // classes 0101 and 0102 both fall under 01. Profit per row is net amount minus net
            // quantity times cost_price; for example, sale 100, return 10, and quantity 5 + 1 gift
            // - 1 return at cost 12 give 90 - 60 = 30.
            sbSum.Append(@"
FROM (
  SELECT a.branch_no, LEFT(b.item_clsno, 2) AS item_clsno,
  SUM(a.sale_qty) AS sale_qty, SUM(a.sale_amt) AS sale_amt,
  SUM(a.ret_qty) AS ret_qty, SUM(a.ret_amt) AS ret_amt,
  SUM(a.giv_qty) AS giv_qty, SUM(a.giv_amt) AS giv_amt,
  SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS sum_qty,
  SUM(a.sale_amt - a.ret_amt) AS sum_amt,
  SUM(a.sale_amt - a.ret_amt - (a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS profit_amt
  FROM t_rm_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

            if (isDateRange)
            {
                string plus = "WHERE";
                for (int j = 0; j < sqlConditions.Count; j++)
                {
                    sbSum.AppendFormat("{0} {1}{2}", plus, sqlConditions[j], Environment.NewLine);
                    plus = "AND";
                }
            }
            else
            {
                // WHERE 1 = 2 keeps the statement valid while guaranteeing an empty result.
                sbSum.Append("WHERE 1 = 2 ");
            }

            // The LEFT JOINs keep class groups even when no class, branch or area name matches.
            // Stock subquery e is grouped the same way, so it joins back on both branch_no and the
            // two-character class code.
            sbSum.Append(@"GROUP BY a.branch_no, LEFT(b.item_clsno, 2)
) a
LEFT JOIN t_bd_item_cls b WITH(NOLOCK) ON a.item_clsno = b.item_clsno
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
LEFT JOIN t_bd_branch_area d WITH(NOLOCK) ON c.branch_clsno = d.branch_clsno
LEFT JOIN (
  SELECT a.branch_no, LEFT(b.item_clsno, 2) AS item_clsno,
  SUM(a.stock_qty) AS stock_qty, SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt
  FROM t_im_branch_stock a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

            if (isDateRange)
            {
                string plus = "WHERE";
                // Date conditions are skipped, so the stock subquery takes the same filters as
                // the stock total above.
                for (int j = 0; j < sqlConditions.Count; j++)
                {
                    string condition = sqlConditions[j];
                    if (condition.Contains("oper_date"))
                    {
                        continue;
                    }

                    sbSum.AppendFormat("{0} {1}{2}", plus, condition, Environment.NewLine);
                    plus = "AND";
                }
            }
            else
            {
                sbSum.Append("WHERE 1 = 2 ");
            }

            sbSum.Append(@"GROUP BY a.branch_no, LEFT(b.item_clsno, 2)
) e ON a.branch_no = e.branch_no AND a.item_clsno = e.item_clsno
");

            // 零销售金额
            if (conditions.ContainsKey("zero_sale"))
            {
                // If zero_sale is absent, no filter is added and "1" keeps zero rows; any other
                // value drops groups whose net quantity is 0. The WHERE applies to the outer
                // query, after all joins.
                string zeroSale = conditions["zero_sale"].ToString().Trim();
                if (zeroSale != "1")
                {
                    sbSum.Append("WHERE a.sum_qty <> 0");
                }
            }

            return sbSum.ToString();
        }

        /// <summary>
        /// 获取总计SQL字符串
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The total row recomputes profit_rate from summed profit over summed net sales
            // instead of adding per-row rates; the share columns have no total here.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(ret_qty) AS ret_qty, SUM(ret_amt) AS ret_amt,
SUM(giv_qty) AS giv_qty, SUM(giv_amt) AS giv_amt,
SUM(profit_amt) AS profit_amt,
SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt,
SUM(sum_qty) AS sum_qty, SUM(sum_amt) AS sum_amt,
CASE WHEN SUM(sale_amt - ret_amt) <> 0 THEN SUM(profit_amt) / SUM(sale_amt - ret_amt) ELSE 0 END AS profit_rate";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by branch area, then branch, then top-level class.
            return "branch_clsno, branch_no, item_clsno";
        }

        /// <summary>
        /// 获取SQL字符串参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Values for code-like fields get a trailing % so they can match by prefix, for
            // example branch_no "01" becomes "01%"; the other fields are passed exactly, and blank
            // or missing keys add no parameter.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // Some parameter names differ from their condition keys: rm_counter becomes
                // @counter_id, fabric_id becomes @fabric_no, and pricefea_id becomes
                // @price_property.
                result.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            // The values in _conditionValues are added after the fixed parameters, and then the
            // whole list is passed to FilterExactQueryFields.
            result.AddRange(RptSaleAnalysisConditions.Parameters(_conditionValues));
            this.FilterExactQueryFields(conditions, result);

            return result;
        }

        #region 私有方法

        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            // The system setting stock_quey_many_sel is turned into a bool that is true only when
            // its value is "1", with "0" as the default.
            return RptSaleAnalysisConditions.Build(conditions, _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1", GetBranchInfo,
                GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), ref hasDataGrant, _conditionValues);
        }

        /// <summary>GetSqlCondtions 的条件所用、GetParams 另加的参数值</summary>
        private readonly Dictionary<string, object> _conditionValues = new Dictionary<string, object>();

        /// <summary>
        /// 获取指定门店信息列表
        /// </summary>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            List<t_bd_branch_info> result = new List<t_bd_branch_info>();

            // Only branches whose branch_no is exactly four characters long are loaded.
            string sql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (DataTable dtBranch = this.Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, new SqlParameter[0]))
            {
                if (dtBranch != null && dtBranch.Rows.Count > 0)
                {
                    t_bd_branch_info branchInfo;
                    foreach (DataRow row in dtBranch.Rows)
                    {
                        branchInfo = new t_bd_branch_info();
                        // Each column is trimmed, because the raw values from the database may
                        // carry padding.
                        branchInfo.branch_no = row["branch_no"].ToString().Trim();
                        branchInfo.branch_clsno = row["branch_clsno"].ToString().Trim();
                        branchInfo.trade_type = row["trade_type"].ToString().Trim();
                        result.Add(branchInfo);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
