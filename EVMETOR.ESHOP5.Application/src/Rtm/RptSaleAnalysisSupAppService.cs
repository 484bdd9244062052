/*
 * Builds the SQL for a sales analysis report grouped by branch and main supplier, along with the
 * totals row, the default sort and the parameters that the base report service uses with it.
 * GetSqlString first asks GetSqlCondtions for the shared WHERE fragments and a data-grant flag. If
 * the grant holds, it runs two totals queries whose results become literal divisors for the share
 * columns of the main query. GetParams supplies the SqlParameters those fragments refer to,
 * including values from _conditionValues, which GetSqlCondtions hands to the condition builder, so
 * conditions are built before parameters. Without a data grant the totals stay zero and the main
 * query returns no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Fills in the report-specific pieces for BaseReportAppService. The columns selected in
    /// GetSqlString carry the names of RptSaleAnalysisSupDTO's properties, with main_supcust
    /// renamed to supcust_no.
    /// </summary>
    public class RptSaleAnalysisSupAppService : BaseReportAppService<RptSaleAnalysisSupDTO>
    {
        #region 重载方法

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // These totals stay zero when the data grant fails or the totals queries return
            // nothing, and a zero total turns its share column into a literal 0.00.
            decimal totalSaleAmt = 0M;
            decimal totalProfit = 0M;
            decimal totalStock = 0M;
            bool isOk = true;
            // Controls only whether stock_qty is read from stock or written as 0.00.
            // stock_cost_amt is selected either way.
            bool hasStockRight = GrantSrv.HasStockRight(currentOperId);
            // isOk comes back false when the operator's data grant fails. The fragments name
            // parameters that GetParams later supplies.
            List<string> sqlCondtions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref isOk);

            StringBuilder sb = new StringBuilder();

            #region 统计销售总额及毛利金额 / 库存总成本

            if (isOk)
            {
                // Computes net sales and cost over the same filters as the main query. Cost uses
                // (sale_qty + giv_qty - ret_qty) * cost_price, the same expression as profit_amt
                // in the grouped subquery, so totalProfit matches the sum of the rows' profit_amt.
                sb.Append(@"SELECT SUM(a.sale_amt - a.ret_amt) AS sale_amt, SUM((a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS cost_amt
FROM t_rm_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
" );
                // The first fragment is prefixed with WHERE and each later one with AND. An empty
                // list leaves the query unfiltered.
                string whereKey = "WHERE";
                for (int i = 0; i < sqlCondtions.Count; i++)
                {
                    sb.AppendFormat("{0} {1}{2}", whereKey, sqlCondtions[i], Environment.NewLine);
                    whereKey = "AND";
                }
                // Each query gets a fresh list from GetParams, because an ADO.NET SqlParameter can
                // belong to only one command's parameter collection at a time.
                using (DataTable dt = Repository.Database.SqlQueryForDatatable(sb.ToString(), CommandType.Text, GetParams(conditions, null).ToArray()))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Example: a sale_amt of 10000 and a cost_amt of 7500 give totalSaleAmt
                        // 10000 and totalProfit 2500.
                        totalSaleAmt = EVMETOR.ESHOP5.Common.Converter.Get(dt.Rows[0]["sale_amt"], 0M);
                        totalProfit = totalSaleAmt - EVMETOR.ESHOP5.Common.Converter.Get(dt.Rows[0]["cost_amt"], 0M);
                    }
                }

                sb.Clear();
                sb.Append(@"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
" );
                whereKey = "WHERE";
                for (int i = 0; i < sqlCondtions.Count; i++)
                {
                    string sqlCondtion = sqlCondtions[i];
                    // Fragments whose text contains oper_date are skipped, so the date range
                    // limits sales while stock balances are totalled without it.
                    if (!sqlCondtion.Contains("oper_date"))
                    {
                        sb.AppendFormat("{0} {1}{2}", whereKey, sqlCondtions[i], Environment.NewLine);
                        whereKey = "AND";
                    }
                }
                // FirstOrDefault yields null when no value comes back, and the HasValue check then
                // keeps totalStock at zero.
                var result = Repository.Database.SqlQuery<decimal?>(sb.ToString(), GetParams(conditions, null).ToArray());
                decimal? cost = result.FirstOrDefault();
                if (cost.HasValue)
                {
                    totalStock = cost.Value;
                }
            }
            #endregion

            sb.Clear();
            // profit_rate is computed per row from net sales, and the CASE gives 0 when sale_amt
            // equals ret_amt rather than dividing by zero. Example: sale_amt 500, ret_amt 100 and
            // profit_amt 80 give 80 / 400 = 0.2.
            sb.AppendFormat(@"SELECT a.branch_no, a.main_supcust AS supcust_no, a.sale_qty, a.sale_amt, a.ret_qty, a.ret_amt, a.giv_qty, a.giv_amt, a.sum_qty, a.sum_amt, a.profit_amt,
b.sup_name, c.branch_name, c.branch_clsno, d.branch_clsname,
{0} AS stock_qty, ISNULL(e.stock_cost_amt, 0) AS stock_cost_amt,
CASE WHEN a.sale_amt <> a.ret_amt THEN a.profit_amt / (a.sale_amt - a.ret_amt) ELSE 0 END AS profit_rate", hasStockRight ? "ISNULL(e.stock_qty, 0)" : "0.00");
            // The total is written into the SQL as a two-decimal literal. Example: a totalSaleAmt
            // of 12345.678 becomes / 12345.68, so a row with net sales of 1000 gets a sale_per of
            // about 0.081. A zero total writes 0.00 for every row instead.
            if (totalSaleAmt != 0M)
            {
                sb.AppendFormat(", (a.sale_amt - a.ret_amt) / {0:F2} AS sale_per", totalSaleAmt);
            }
            else
            {
                sb.Append(", 0.00 AS sale_per");
            }
            if (totalProfit != 0M)
            {
                sb.AppendFormat(", a.profit_amt / {0:F2} AS profit_per", totalProfit);
            }
            else
            {
                sb.Append(", 0.00 AS profit_per");
            }
            // The stock share divides the joined stock cost, which is 0 when a branch and supplier
            // pair has no stock row.
            if (totalStock != 0M)
            {
                sb.AppendFormat(", ISNULL(e.stock_cost_amt, 0) / {0:F2} AS stock_cost_per", totalStock);
            }
            else
            {
                sb.Append(", 0.00 AS stock_cost_per");
            }

            // Sales are grouped by branch and by the item's main supplier. sum_qty is sale minus
            // return plus gift quantity, and profit_amt is net sales minus the cost of all
            // quantity that went out, gifts included.
            sb.Append(@"
FROM (
  SELECT a.branch_no, b.main_supcust,
  SUM(a.sale_qty) AS sale_qty, SUM(a.sale_amt) AS sale_amt,
  SUM(a.ret_qty) AS ret_qty, SUM(a.ret_amt) AS ret_amt,
  SUM(a.giv_qty) AS giv_qty, SUM(a.giv_amt) AS giv_amt,
  SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS sum_qty,
  SUM(a.sale_amt - a.ret_amt) AS sum_amt,
  SUM(a.sale_amt - a.ret_amt - (a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS profit_amt
  FROM t_rm_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
" );
            // Without a data grant, both subqueries get WHERE 1 = 2, so the report comes back
            // empty.
            if (isOk)
            {
                string whereKey = "WHERE";
                for (int i = 0; i < sqlCondtions.Count; i++)
                {
                    sb.AppendFormat("{0} {1}{2}", whereKey, sqlCondtions[i], Environment.NewLine);
                    whereKey = "AND";
                }
            }
            else
            {
                sb.Append("WHERE 1 = 2 ");
            }

            // The LEFT JOINs keep every grouped sales row even when supplier, branch, class or
            // stock data is missing. Supplier names are taken only from records flagged 'S'.
            sb.Append(@"GROUP BY a.branch_no, b.main_supcust
) a
LEFT JOIN t_bd_supcust_info b WITH(NOLOCK) ON a.main_supcust = b.supcust_no AND b.supcust_flag = 'S'
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
LEFT JOIN t_bd_branch_area d WITH(NOLOCK) ON c.branch_clsno = d.branch_clsno
LEFT JOIN (
  SELECT a.branch_no, b.main_supcust,
  SUM(a.stock_qty) AS stock_qty, SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt
  FROM t_im_branch_stock a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
" );
            if (isOk)
            {
                string whereKey = "WHERE";
                // Date conditions are dropped, so the stock side takes the same filters as the
                // stock total above.
                for (int i = 0; i < sqlCondtions.Count; i++)
                {
                    string sqlCondtion = sqlCondtions[i];
                    if (!sqlCondtion.Contains("oper_date"))
                    {
                        sb.AppendFormat("{0} {1}{2}", whereKey, sqlCondtions[i], Environment.NewLine);
                        whereKey = "AND";
                    }
                }
            }
            else
            {
                sb.Append("WHERE 1 = 2 ");
            }
            // Stock is joined on both branch and main supplier, so a pair with stock but no sales
            // under the filters never appears as a row of its own.
            sb.Append(@"GROUP BY a.branch_no, b.main_supcust
) e ON a.branch_no = e.branch_no AND a.main_supcust = e.main_supcust
");

            //零销售
            if (conditions.ContainsKey("zero_sale"))
            {
                // Any value other than 1 drops rows whose net quantity is zero, and when the key
                // is absent no such filter is added. This WHERE applies to the outer query, after
                // the joins.
                string zeroSale = conditions["zero_sale"].ToString().Trim();
                if (zeroSale != "1")
                {
                    sb.Append("WHERE a.sum_qty <> 0");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// In the totals row, profit_rate is recomputed from the summed values rather than summed.
        /// Example: rows with net 100 and profit 20 and with net 300 and profit 30 give 50 / 400 =
        /// 0.125. The share columns are not totalled.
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

        protected override string GetDefaultSort()
        {
            // Sorts by branch class first, then by branch, then by supplier number.
            return "branch_clsno, branch_no, supcust_no";
        }

        /// <summary>
        /// Adds one parameter for each condition key that is present with a non-blank trimmed
        /// value. Prefix-style keys get a trailing %, so a branch_no of 01 becomes 01%.
        /// combine_sta, rm_counter, online_year, season_id, fabric_id, pricefea_id and age_id are
        /// passed as entered.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();

            //门店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //货号
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            //组套状态
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }

            //机台号
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The parameter name does not always match the condition key: rm_counter becomes
                // @counter_id, fabric_id becomes @fabric_no and pricefea_id becomes
                // @price_property.
                pars.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            }

            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //品牌编码
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //上市年份
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            //开发年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            //材质
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }

            //价格属性
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }

            //适用年龄
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            // Adds parameters for the values in _conditionValues, which GetSqlString has already
            // passed to the builder through GetSqlCondtions. FilterExactQueryFields then runs on
            // the finished list.
            pars.AddRange(RptSaleAnalysisConditions.Parameters(_conditionValues));
            FilterExactQueryFields(conditions, pars);

            return pars;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// Passes the builder a flag that is true only when the system value stock_quey_many_sel is
        /// 1 (default 0). It also passes the GetBranchInfo method itself rather than its result,
        /// along with the operator's granted branches. hasDataGrant comes back through ref.
        /// </summary>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            return RptSaleAnalysisConditions.Build(conditions, _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1", GetBranchInfo,
                GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), ref hasDataGrant, _conditionValues);
        }

        /// <summary>GetSqlCondtions 的条件所用、GetParams 另加的参数值</summary>
        private readonly Dictionary<string, object> _conditionValues = new Dictionary<string, object>();

        /// <summary>
        /// Reads the branches whose code is four characters long, trimming code, class and trade
        /// type. An empty or missing table gives an empty list.
        /// </summary>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            List<t_bd_branch_info> list = new List<t_bd_branch_info>();

            string sql = @"SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (DataTable dt = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        t_bd_branch_info entity = new t_bd_branch_info();
                        entity.branch_no = dr["branch_no"].ToString().Trim();
                        entity.branch_clsno = dr["branch_clsno"].ToString().Trim();
                        entity.trade_type = dr["trade_type"].ToString().Trim();
                        list.Add(entity);
                    }
                }
            }
            return list;
        }

        #endregion
    }
}
