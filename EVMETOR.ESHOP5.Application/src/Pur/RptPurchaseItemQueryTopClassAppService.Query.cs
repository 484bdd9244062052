/*
 * Builds the SQL for a purchase report with one row per top-level item class, meaning the first
 * two characters of item_clsno, and supplies the totals column list and the default sort as
 * overrides of BasePurchaseReportAppService. GetSqlString sums approved PI and RO sheets by class
 * prefix and adds filters that refer to named parameters such as @beginDate, whose values the
 * caller must supply under those names. It then adds branch and class grants. When a system
 * setting is on, it also joins new-item counts and sales and profit figures from the daily
 * summary. GetSumSqlString and GetDefaultSort use the column aliases that GetSqlString produces,
 * so renaming a column means changing all three.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur {
    /// <summary>
    /// 按商品分类查询报表(一级) 服务
    /// </summary>
    public partial class RptPurchaseItemQueryTopClassAppService : BasePurchaseReportAppService<RptPurchaseItemQueryClassDTO> {
        /// <summary>
        /// 获取查询sql
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前用户ID</param>
        /// <param name="currentBranchNo">当前门店编号</param>
        /// <param name="currentBranchTradeType">当前门店类型</param>
        /// <param name="isAreaLogin">是否地区登录</param>
        /// <param name="currentAreaNo">地区编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            //是否使用特殊定制方案
            bool customize_by_business = _sysSetSrv.GetSystemValByVarId("baiyuxin_customize") == "1";
            // The text is built in a fixed order: outer select, inner aggregate, filters, grants,
            // inner GROUP BY, then optional joins. Every WHERE fragment must be appended before
            // the inner GROUP BY is closed.
            StringBuilder sb = new StringBuilder();
            // The outer query reads the inner aggregate as alias a and the class table as alias b.
            // plus_amt is sale value minus cost value, so sale_amt 120 and sub_amt 100 give 20.
            sb.Append("SELECT a.item_clsno, a.pi_qty, a.return_qty, a.pi_amt, a.return_amt, a.give_qty, a.sale_amt, a.sub_qty, a.sub_amt, a.sub_amt_tax, (a.sale_amt - a.sub_amt) AS plus_amt, b.item_clsname, ");
            if (customize_by_business) {
                // ISNULL is needed because the c and d joins are LEFT JOINs and may find no match
                // for a class. profit_rate guards against division by zero: profit 30 over sales
                // 150 gives 0.2, and sales 0 gives 0.
                sb.Append("ISNULL(c.new_item_qty, 0) AS new_item_qty, ISNULL(d.total_sale_qty, 0) AS total_sale_qty,\r\n" +
                    "ISNULL(d.total_sale_amt, 0) AS total_sale_amt, ISNULL(d.profit_amt, 0) AS profit_amt,\r\n" +
                    "CASE WHEN ISNULL(d.total_sale_amt, 0) <> 0 THEN ISNULL(d.profit_amt, 0) / ISNULL(d.total_sale_amt, 0) ELSE 0 END AS profit_rate ");
            }
            else {
                // These fixed zero columns keep the column set the same in both modes, so the SUMs
                // in GetSumSqlString work either way.
                sb.Append("0 AS new_item_qty, 0.00 AS total_sale_qty, 0.00 AS total_sale_amt, 0.00 AS profit_amt, 0.00 AS profit_rate ");
            }
            // Only approved PI and RO sheets are read. PI lines count positive and RO lines are
            // negated. A PI line with real_qty 10 and valid_price 5 adds 10 to pi_qty and 50 to
            // pi_amt and sub_amt. sub_amt_tax takes the tax share out of a tax-inclusive amount:
            // 113 at tax 0.13 gives 113 * 0.13 / 1.13 = 13.
            sb.Append("FROM (\r\n" +
                "  SELECT LEFT(c.item_clsno, 2) AS item_clsno,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'RO' THEN -b.real_qty ELSE 0 END) AS return_qty,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'PI' THEN b.real_qty * b.valid_price ELSE 0 END) AS pi_amt,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'RO' THEN -b.real_qty * b.valid_price ELSE 0 END) AS return_amt,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'PI' THEN b.send_qty ELSE -b.send_qty END) AS give_qty,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'PI' THEN b.real_qty ELSE -b.real_qty END * b.sale_price) AS sale_amt,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'PI' THEN b.real_qty + b.send_qty ELSE -(b.real_qty + b.send_qty) END) AS sub_qty,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'PI' THEN b.real_qty ELSE -b.real_qty END * b.valid_price) AS sub_amt,\r\n" +
                "  SUM(CASE a.trans_no WHEN 'PI' THEN b.real_qty ELSE -b.real_qty END * b.valid_price * b.tax / ( 1 + b.tax )) AS sub_amt_tax\r\n" +
                "  FROM t_pm_sheet_master a WITH(NOLOCK)\r\n" +
                "  INNER JOIN t_pm_sheet_detail b WITH(NOLOCK) ON a.sheet_no = b.sheet_no\r\n" +
                "  INNER JOIN t_bd_item_info c WITH(NOLOCK) ON b.item_no = c.item_no\r\n" +
                "  WHERE a.approve_flag = '1'\r\n" +
                "  AND a.trans_no IN ('PI', 'RO') "
            );
            #region 条件
            // Each filter is added only when its key exists and its trimmed value is not empty, so
            // null or blank conditions are ignored. The trailing space in each fragment keeps it
            // apart from the next one.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim())) {
                sb.Append("AND a.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim())) {
                sb.Append("AND a.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim())) {
                // LIKE lets the caller pass wildcard patterns. The value itself stays a parameter
                // and is not concatenated into the SQL.
                sb.Append("AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim())) {
                sb.Append("AND c.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>()?.Trim())) {
                // Because the base filter already limits trans_no to PI and RO, any other
                // sheet_type value returns no rows.
                sb.Append("AND a.trans_no = @sheet_type ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim())) {
                sb.Append("AND c.item_clsno LIKE @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim())) {
                sb.Append("AND c.item_brand LIKE @item_brand ");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim())) {
                sb.Append("AND a.supcust_no = @supcust_no ");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim())) {
                sb.Append("AND a.order_man LIKE @order_man ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim())) {
                // The first four characters of the sheet's branch_no are matched against branches
                // whose class code matches the pattern.
                sb.Append("AND LEFT(a.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno LIKE @branch_area) ");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim())) {
                sb.Append("AND c.season_no = @season_id ");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>()?.Trim())) {
                sb.Append("AND c.price_property = @price_property ");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>()?.Trim())) {
                sb.Append("AND c.age_id = @age_id ");
            }
            #endregion
            #region 权限
            // saleRight repeats the grant restrictions for the sales subquery, where the item
            // table is alias b. It is only used when the customized columns are on.
            StringBuilder saleRight = new StringBuilder();
            // A null list adds no branch restriction. An empty list adds the always-false 1 = 2,
            // so the report returns no rows.
            List<string> grantBranchs = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (grantBranchs != null) {
                if (grantBranchs.Count == 0) {
                    sb.Append("AND 1 = 2 ");
                    saleRight.Append("AND 1 = 2 ");
                }
                else {
                    // Each branch becomes a quoted literal with embedded quotes doubled, and a
                    // null entry becomes ''. For example, 0001 and 0002 give IN ('0001','0002'),
                    // which is compared with the first four characters of branch_no.
                    sb.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", string.Join(",", grantBranchs.Select(b => string.Format("'{0}'", (b ?? string.Empty).Replace("'", "''")))));
                    saleRight.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", string.Join(",", grantBranchs.Select(b => string.Format("'{0}'", (b ?? string.Empty).Replace("'", "''")))));
                }
            }
            if (UsePriceDataAuthorization()) {
                DataRightType rightType;
                string rightStr;
                // When the check succeeds with CLASS rights, rows are limited to the class
                // prefixes in rightStr, which is inserted into the SQL as-is. Other right types
                // add nothing, and a failed check blocks all rows.
                bool rightResult = CheckDataGrant(currentOperId, out rightType, out rightStr);
                if (rightResult) {
                    if (rightType == DataRightType.CLASS) {
                        sb.AppendFormat("AND LEFT(c.item_clsno, 2) IN ({0}) ", rightStr);
                        saleRight.AppendFormat("AND LEFT(b.item_clsno, 2) IN ({0}) ", rightStr);
                    }
                }
                else {
                    sb.Append("AND 1 = 2 ");
                    saleRight.Append("AND 1 = 2 ");
                }
            }
            #endregion
            // This closes the inner aggregate, grouped by the two-character prefix. The LEFT JOIN
            // to the class table keeps a prefix that has no class row, with a null item_clsname.
            sb.Append("\r\n" +
                "GROUP BY LEFT(c.item_clsno, 2)\r\n" +
                ") a\r\n" +
                "LEFT JOIN t_bd_item_cls b WITH(NOLOCK) ON a.item_clsno = b.item_clsno\r\n");
            if (customize_by_business) {
                // This subquery counts items by class prefix whose build_date falls in the
                // report's date range. Only the class and date filters apply here, and saleRight
                // is not appended to it.
                sb.Append("LEFT JOIN (\r\n" +
                    "  SELECT LEFT(item_clsno, 2) AS item_clsno, COUNT(1) AS new_item_qty\r\n" +
                    "  FROM t_bd_item_info WITH(NOLOCK)\r\n" +
                    "  WHERE 1 = 1\r\n");
                #region 条件
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim())) {
                    sb.Append("AND item_clsno LIKE @item_clsno ");
                }
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim())) {
                    sb.Append("AND build_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim())) {
                    sb.Append("AND build_date <= @endDate ");
                }
                #endregion
                // The alias c here names the new-item subquery in the outer query. It is separate
                // from the item-table alias c inside the aggregate.
                sb.Append("GROUP BY LEFT(item_clsno, 2)\r\n" +
                    ") c ON a.item_clsno = c.item_clsno\r\n");
                // Sales come from the daily summary table. The supplier filter maps to the item's
                // main_supcust, and order_man and sheet_type are not applied. The branch and class
                // grants added above restrict this subquery too.
                sb.Append("LEFT JOIN (\r\n" +
                    "  SELECT LEFT(b.item_clsno, 2) AS item_clsno,\r\n" +
                    "  SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS total_sale_qty,\r\n" +
                    "  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS total_sale_amt,\r\n" +
                    "  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt - a.avg_cost_amt) AS profit_amt\r\n" +
                    "  FROM t_da_jxc_daysum a WITH(NOLOCK)\r\n" +
                    "  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n" +
                    "  WHERE 1 = 1\r\n");
                #region 条件
                // These filters repeat the main ones but point at the daily-summary alias a and
                // the item alias b.
                if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim())) {
                    sb.Append("AND b.item_brand LIKE @item_brand ");
                }
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim())) {
                    sb.Append("AND b.item_clsno LIKE @item_clsno ");
                }
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim())) {
                    sb.Append("AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim())) {
                    sb.Append("AND a.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim())) {
                    sb.Append("AND a.branch_no LIKE @branch_no ");
                }
                if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim())) {
                    sb.Append("AND b.item_no LIKE @item_no ");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim())) {
                    sb.Append("AND b.main_supcust = @supcust_no ");
                }
                if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim())) {
                    sb.Append("AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
                }
                if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim())) {
                    sb.Append("AND b.season_no = @season_id ");
                }
                if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>()?.Trim())) {
                    sb.Append("AND b.price_property = @price_property ");
                }
                if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>()?.Trim())) {
                    sb.Append("AND b.age_id = @age_id ");
                }
                #endregion
                // saleRight is appended last among the subquery's WHERE fragments so that it comes
                // before that subquery's GROUP BY.
                sb.Append(saleRight);
                sb.Append("GROUP BY LEFT(b.item_clsno, 2)\r\n" +
                    ") d ON a.item_clsno = d.item_clsno\r\n");
            }
            // The returned statement has no ORDER BY.
            return sb.ToString();
        }

        /// <summary>
        /// 获取要汇总的字段字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString() {
            // profit_rate is worked out again from the summed profit and sales, not by adding up
            // the per-class rates. Classes at 10/100 and 30/50 give 40/150 ≈ 0.267. Every alias
            // here must match a column produced by GetSqlString.
            return "SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty, SUM(pi_amt) AS pi_amt, SUM(return_amt) AS return_amt,\r\n" +
            "SUM(give_qty) AS give_qty, SUM(sale_amt) AS sale_amt, SUM(sub_qty) AS sub_qty, SUM(sub_amt) AS sub_amt,\r\n" +
            "SUM(plus_amt) AS plus_amt, SUM(sub_amt_tax) AS sub_amt_tax,\r\n" +
            "SUM(new_item_qty) AS new_item_qty, SUM(total_sale_qty) AS total_sale_qty, SUM(total_sale_amt) AS total_sale_amt,\r\n" +
            "SUM(profit_amt) AS profit_amt,\r\n" +
            "CASE WHEN SUM(total_sale_amt) <> 0 THEN SUM(profit_amt) / SUM(total_sale_amt) ELSE 0 END AS profit_rate";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort() {
            // item_clsno here is the two-character class prefix produced by the inner aggregate.
            return "item_clsno";
        }
    }
}
