/*
 * Builds the SQL and parameters for a stock report that totals quantity and cost amount per item
 * across all branch stock rows, without splitting by branch. GetSqlString reuses the WHERE clause
 * built by RptTryStockQueryStockSummaryAppService and adds an optional HAVING filter on total
 * quantity. GetParams supplies the SqlParameters those clauses refer to, so a placeholder used in
 * the SQL and the parameter list must stay in step. GetSumSqlString and GetDefaultSort give the
 * totals row and default order by the result column aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM {
    /// <summary>
    /// Report service producing RptTryStockQueryItemStockSummaryDTO rows, one per item.
    /// </summary>
    public class RptTryStockQueryItemStockSummaryAppService : BaseReportAppService<RptTryStockQueryItemStockSummaryDTO> {
        /// <summary>
        /// Reads the "Look_Other_Stock" database setting as a string, passing "0" as the fallback.
        /// </summary>
        public string LookOtherStock {
            get { return ConfigManager.GetDBConfig<string>("Look_Other_Stock", "0"); }
        }

        /// <summary>
        /// 商品库存合计（不分门店）：库存表、商品条件与门店、数据权限同门店库存汇总表，数量与成本金额按商品汇总，
        /// 库存上下限比较商品的合计数量
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            // {0} takes the condition text and {1} the HAVING clause; large_qty leaves stock_qty
            // unconverted when purchase_spec is 1, zero or negative, which keeps a division by
            // zero out, and otherwise divides, e.g. 25 on hand with a spec of 12 gives 2.0833;
            // stock_amt sums quantity times average cost per stock row.
            string sql = @"
SELECT  i.item_no , i.item_name , i.item_subno , i.item_rem , i.item_supcust , i.unit_no , i.item_size ,
        SUM(s.stock_qty) AS stock_qty ,
        SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4), s.stock_qty / i.purchase_spec) END) AS large_qty ,
        SUM(s.stock_qty * s.avg_cost) AS stock_amt ,
        i.item_clsno , cls.item_clsname , i.item_brand , brand.item_brandname
FROM    t_im_branch_stock s
        INNER JOIN t_bd_item_info i ON i.item_no = s.item_no
        LEFT JOIN t_bd_item_cls cls ON cls.item_clsno = i.item_clsno
        LEFT JOIN t_bd_item_brand brand ON brand.item_brand = i.item_brand
WHERE 1=1 {0}
GROUP BY i.item_no , i.item_name , i.item_subno , i.item_rem , i.item_supcust , i.unit_no , i.item_size ,
        i.item_clsno , cls.item_clsname , i.item_brand , brand.item_brandname
{1}";
            // Collects the bounds on each item's summed quantity; both comparisons are strict, so
            // an item exactly at a bound is excluded.
            StringBuilder having = new StringBuilder();
            if(RptTryStockQueryStockSummaryAppService.HasCondition(conditions, "stock_great")) having.Append(" AND SUM(s.stock_qty) > @stock_great");
            if(RptTryStockQueryStockSummaryAppService.HasCondition(conditions, "stock_less")) having.Append(" AND SUM(s.stock_qty) < @stock_less");
            // With both bounds the tail reads "HAVING 1=1 AND SUM(s.stock_qty) > @stock_great AND
            // SUM(s.stock_qty) < @stock_less"; with none it is empty and the query ends at GROUP
            // BY.
            return string.Format(sql, new RptTryStockQueryStockSummaryAppService().StockWhere(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo),
                having.Length > 0 ? "HAVING 1=1" + having : string.Empty);
        }

        /// <summary>
        /// These names must match the stock_qty, large_qty and stock_amt aliases of the SELECT
        /// above.
        /// </summary>
        protected override string GetSumSqlString() {
            return @"SUM(stock_qty) AS stock_qty,SUM(large_qty) AS large_qty,SUM(stock_amt) AS stock_amt";
        }

        protected override string GetDefaultSort() {
            return "item_no asc";
        }

        /// <summary>
        /// Each text condition is added only when its key exists and its trimmed value is
        /// non-empty; the time argument is not read here.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            var result = new List<SqlParameter>();
            // The trailing "%" turns the trimmed value into a prefix pattern, e.g. " 6901 "
            // becomes "6901%".
            if(conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("third_code") && !string.IsNullOrEmpty(conditions["third_code"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@third_code", conditions["third_code"].ToObject<string>().Trim() + "%"));
            }
            // not_zero is passed as a "%"-suffixed string like the text filters.
            if(conditions.ContainsKey("not_zero") && !string.IsNullOrEmpty(conditions["not_zero"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@not_zero", conditions["not_zero"].ToObject<string>().Trim() + "%"));
            }
            // The quantity bounds are passed without "%", since they feed the numeric comparisons
            // in the HAVING clause.
            if(conditions.ContainsKey("stock_great") && !string.IsNullOrEmpty(conditions["stock_great"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@stock_great", conditions["stock_great"].ToObject<string>().Trim()));
            }
            if(conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<string>().Trim()));
            }

            return result;
        }
    }
}
