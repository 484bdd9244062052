/*
 * Builds a report of sales, cost, profit and current stock for recently created items, one row per
 * warehouse and item, by overriding hooks of its base class. GetSqlString assembles the row query,
 * adding a filter clause for each non-blank condition and writing the login branch number back
 * into the conditions dictionary. GetParams then turns the same conditions into SQL parameters, so
 * every @name the query uses gets a value. Rows are sorted and subtotalled by warehouse, and
 * GetSumSqlString and GetSumDictionary give matching grand and group totals over the row columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 新款销售库存汇总表
    /// </summary>
    public class RptNewItemSaleWhSummaryAppService : BaseGroupReportAppService<RptNewItemSaleWhSummaryDTO>
    {
        /// <summary>
        /// 汇总字段添加
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Grand totals over the grouped rows. avg_rate is profit over wholesale sales only
            // (so_amt), with 0 when sales are 0; for example 200 / 800 = 0.25.
            return @"SUM(stock_qty) AS stock_qty,
SUM(so_qty) AS so_qty, SUM(so_amt) AS so_amt,
SUM(avg_cost_amt) AS avg_cost_amt, SUM(avg_profit_amt) AS avg_profit_amt,
CASE WHEN SUM(so_amt) = 0 THEN 0.0 ELSE SUM(avg_profit_amt) / SUM(so_amt) END AS avg_rate";
        }

        /// <summary>
        /// 行查询：新品（建档 @create_day 天内）在各仓库（t_da_jxc_daysum 的 branch_no）的销售与库存（同新品销售汇总表的口径），条件与 GetParams 相同；
        /// 零售价取登录门店的价（@login_branch_no）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string where = string.Empty;
            // Each pair maps a condition key to its clause. A clause is added only when the key is
            // present and not blank, the same test GetParams uses before adding the matching
            // parameter, so the SQL never names a filter parameter that is absent.
            foreach (var pair in new[] { new[] { "branch_no", " AND A.branch_no like @branch_no" }, new[] { "item_clsno", " AND B.item_clsno like @item_clsno" },
                new[] { "sup_no", " AND B.main_supcust like @sup_no" }, new[] { "item_brand", " AND B.item_brand like @item_brand" },
                new[] { "branch_area", " AND C.branch_clsno like @branch_area" } })
            {
                if (conditions.ContainsKey(pair[0]) && !string.IsNullOrEmpty(conditions[pair[0]].ToObject<string>().Trim()))
                {
                    where += pair[1];
                }
            }
            where += GrantByBranch("A", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("B", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // GetParams adds @login_branch_no only when this key exists, and the row query always
            // uses it, so the parameter exists only if this method has run on the same dictionary
            // first. A null branch becomes an empty string.
            conditions["loginBranchNo"] = currentBranchNo ?? string.Empty;
            // Net quantity per daily row is wholesale plus retail, minus retail returns, plus send
            // quantity. For example, 5 + 3 - 1 + 2 = 9. Null columns count as 0.
            const string qty = "(isnull(A.so_qty,0) + isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0))";
            // The net amount has no send term, so send quantity raises so_qty and cost but not
            // so_amt.
            const string amt = "(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0))";
            // The inner query groups daily rows by warehouse and item and takes branch_no as the
            // first four characters of the warehouse number, which also joins the area table. Cost
            // is quantity times each row's cost_price, and profit is amount minus that cost; for
            // example, amount 100, quantity 9 and cost price 8 give profit 28. Items count only if
            // built within @create_day days of today, compared as date strings. The outer query
            // sets rate and average price to 0 when the divisor is 0, reads stock (0 if none), and
            // drops groups whose totals are all zero.
            return string.Format(@"select AA.*, case when AA.so_amt=0 then 0 else AA.avg_profit_amt/AA.so_amt end as avg_rate,
                    case when AA.so_qty=0 then 0 else AA.so_amt/AA.so_qty end as avg_sale_price,
                    isnull((select sum(stock_qty) from t_im_branch_stock s where s.branch_no=AA.wh_no and s.item_no=AA.item_no),0) as stock_qty from (
                SELECT A.branch_no as wh_no, W.branch_name as wh_name, left(A.branch_no,4) as branch_no, A.item_no, B.item_name,
                    dbo.fn_get_sale_price(A.item_no,@login_branch_no) as sale_price, CONVERT(VARCHAR(15), B.build_date, 23) AS build_date,
                    sum({0}) as so_qty, sum({1}) as so_amt, sum({0} * isnull(A.cost_price,0)) as avg_cost_amt,
                    sum({1} - {0} * isnull(A.cost_price,0)) as avg_profit_amt
                FROM t_da_jxc_daysum A
                    left join t_bd_item_info B on A.item_no = B.item_no
                    left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                    left join t_bd_branch_info W on A.branch_no = W.branch_no
                WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate) {2} and
                    CONVERT(varchar(10),B.build_date,20) >= CONVERT(varchar(10),dateAdd(day,-@create_day,getdate()),20) and
                    (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0) <> 0 or isnull(A.pos_amt,0) <> 0 or isnull(A.pos_ret_qty,0) <> 0 or isnull(A.so_qty,0) <> 0 or isnull(A.pos_send_qty,0) <> 0)
                GROUP BY A.branch_no, W.branch_name, A.item_no, B.item_name, B.build_date) AA
                where (so_qty<>0 or so_amt<>0 or avg_cost_amt<>0 or avg_profit_amt<>0)",
                qty, amt, where);
        }

        /// <summary>
        /// Sorted by warehouse first so that rows of the same warehouse sit together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "wh_no, item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ls = new System.Collections.Generic.List<SqlParameter>();
            // These defaults span any date when a bound is missing, blank or null.
            DateTime dtDefaultBeginDate = Convert.ToDateTime("1900-01-01 00:00:00");
            DateTime dtDefaultEndDate = Convert.ToDateTime("9999-01-01 00:00:00");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d.HasValue)
                {
                    dtDefaultBeginDate = d.Value;
                }
            }
            ls.Add(new SqlParameter("@beginDate", dtDefaultBeginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d.HasValue)
                {
                    // An end day of today or later is replaced by the supplied time when there is
                    // one. Otherwise the end day is pushed to 23:59:59 so that the whole day is
                    // included.
                    if (DateTime.Compare(d.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtDefaultEndDate = time.Value;
                    }
                    else
                    {
                        dtDefaultEndDate = d.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            ls.Add(new SqlParameter("@endDate", dtDefaultEndDate));
            if (conditions.ContainsKey("Day") && !string.IsNullOrEmpty(conditions["Day"].ToObject<string>().Trim()))
            {
                // int.Parse throws when "Day" is not an integer.
                int days = int.Parse(conditions["Day"].ToObject<string>());
                ls.Add(new SqlParameter("@create_day", days));
            }
            else
            {
                // With no "Day" given, items count as new over a 30-day window.
                ls.Add(new SqlParameter("@create_day", 30));
            }
           
            // Text filters get a trailing % so that they match by prefix through the LIKE clauses
            // in GetSqlString. For example, branch_no "01" matches warehouses "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // No "%" is added here, unlike the other text filters, so area matching is exact
                // unless the SQL using it adds its own pattern.
                ls.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            // The value is passed untrimmed, as GetSqlString stored it.
            if (conditions.ContainsKey("loginBranchNo"))
            {
                ls.Add(new SqlParameter("@login_branch_no", conditions["loginBranchNo"].ToObject<string>()));
            }
            return ls;
        }

        protected override List<string> GetGroupByFields()
        {
            // Subtotals are grouped by warehouse, which is consistent with the default sort.
            return new List<string>() { "wh_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            return new List<string>();
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Group subtotals; these must mirror GetSumSqlString so that group and grand totals
            // agree. The rate is a custom expression computed from the sums, 0 when sales are 0.
            return new Dictionary<string, SumExpression>()
            {
                {"stock_qty", new SumExpression("SUM(stock_qty)")},
                {"so_qty", new SumExpression("SUM(so_qty)")},
                {"so_amt", new SumExpression("SUM(so_amt)")},
                {"avg_cost_amt", new SumExpression("SUM(avg_cost_amt)")},
                {"avg_profit_amt", new SumExpression("SUM(avg_profit_amt)")},
                {"avg_rate", new SumExpression(SumType.Custom, "iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))")}
            };
        }

    }
}
