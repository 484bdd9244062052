/*
 * Builds the monthly branch target-versus-actual report query for the base report service. The
 * query's left side reads monthly targets (plan_type '5', time_type '0'). Its right side totals
 * stock-flow sales and costs per branch and month, and the two are joined on code and month, with
 * the branch name added. GetParams supplies @branch_no and @year_month under exactly the tests
 * that make GetSqlString emit those placeholders, so the two methods must change together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptWarehouseTargetMonthAppService : BaseReportAppService<RptBranchTargetBranchMonthDTO>
    {
        /// <summary>
        /// The net sale and net profit coefficients default to 1 and go into the SQL text as
        /// literals, not parameters. If a value is given but does not parse, decimal.TryParse
        /// leaves the coefficient at 0, which zeroes the net columns and percentages.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            /*-------------------------------------参数列表-------------------------------------*/
            decimal netSaleRt = 1;// 销售净额系数
            if (conditions.ContainsKey("net_salerate")) //销售净额系数
            {
                var netSaleRtStr = conditions["net_salerate"].ToString().Trim();
                if (netSaleRtStr.Length > 0)
                {
                    decimal.TryParse(netSaleRtStr, out netSaleRt);
                }
            }

            decimal netProfitRt = 1; // 毛利额系数
            if (conditions.ContainsKey("net_profitrate")) // 毛利额系数
            {
                var netProfitRtStr = conditions["net_profitrate"].ToString().Trim();
                if (netProfitRtStr.Length > 0)
                {
                    decimal.TryParse(netProfitRtStr, out netProfitRt);
                }
            }
            StringBuilder sql = new StringBuilder();
            // The percent columns are text. With actual sales of 8000, a coefficient of 0.9 and a
            // target of 10000, target_sale_per is 8000 * 0.9 / 10000 * 100 = 72, converted and
            // followed by '%'. A zero target yields '0.00%' instead of dividing by zero.
            sql.AppendFormat(
@"SELECT a.year_month, a.code_id, a.sale_amt AS target_sale_amt, a.profit_amt AS target_profit_amt, c.branch_name AS code_name,
ISNULL(b.sale_amt, 0) AS sale_amt,
ISNULL(b.sale_amt, 0) - ISNULL(b.cost_amt, 0) AS profit_amt,
ISNULL(b.sale_amt, 0) * {0} AS net_sale_amt,
(ISNULL(b.sale_amt, 0) - ISNULL(b.cost_amt, 0)) * {1} AS net_profit_amt,
CASE WHEN a.sale_amt = 0 THEN '0.00' ELSE CONVERT(VARCHAR(50), ISNULL(b.sale_amt, 0) * {0} / a.sale_amt * 100) END + '%' AS target_sale_per,
CASE WHEN a.profit_amt = 0 THEN '0.00' ELSE CONVERT(VARCHAR(50), (ISNULL(b.sale_amt, 0) - ISNULL(b.cost_amt, 0)) * {1} / a.profit_amt * 100) END + '%' AS target_profit_per
FROM (
SELECT year_month, code_id, sale_amt, profit_amt
FROM t_da_sale_target WITH(NOLOCK)
WHERE plan_type = '5'
AND time_type = '0'
",
netSaleRt,
netProfitRt);
            // GetParams appends '%' to @branch_no, so this is a prefix match: '01' keeps every
            // target code starting with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sql.Append("AND code_id LIKE @branch_no ");
            }
            // year_month must use the 'yyyy-mm' form, because the flow side compares it with
            // CONVERT(CHAR(7), oper_date, 120).
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sql.Append("AND year_month = @year_month ");
            }
            // A null grant list means no branch restriction. An empty list adds an always-false
            // predicate, so nothing is returned. Otherwise the first four characters of code_id
            // must appear in the list.
            List<string> grantBranchList = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (grantBranchList != null)
            {
                if (grantBranchList.Count == 0)
                {
                    sql.Append("AND 1 = 2 ");
                }
                else
                {
                    // Grant codes are inlined as quoted literals with single quotes doubled; a
                    // null entry becomes an empty literal.
                    var sCodeIdList = string.Join(",", grantBranchList.Select(b => $"'{(b ?? string.Empty).Replace("'", "''")}'"));
                    sql.AppendFormat("AND LEFT(code_id, 4) IN ({0}) ", sCodeIdList);
                }
            }
            // Quantity counts as positive when db_no is '-' and as negative otherwise, for
            // trans_no SO, RI and PT. Cost comes from the day-summary row with the same item, the
            // same first four branch characters and the same day, so flow rows without one drop
            // out of both sums.
            sql.Append(
@") a
LEFT JOIN (
SELECT a.branch_no, CONVERT(CHAR(7), a.oper_date, 120) AS oper_date,
SUM(CASE a.db_no WHEN '-' THEN a.real_qty ELSE -a.real_qty END * a.price) AS sale_amt,
SUM(CASE a.db_no WHEN '-' THEN a.real_qty ELSE -a.real_qty END * b.cost_price) AS cost_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_da_jxc_daysum b WITH(NOLOCK) ON a.item_no = b.item_no AND LEFT(a.branch_no, 4) = b.branch_no AND CONVERT(CHAR(10), a.oper_date, 120) = b.oper_date
WHERE a.trans_no IN ('SO','RI','PT')
");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sql.Append("AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sql.Append("AND CONVERT(CHAR(7), a.oper_date, 120) = @year_month ");
            }

            // 处理门店权限
            if (grantBranchList != null)
            {
                // The same grant rule is applied to the flow side, so ungranted branch sales never
                // reach the join.
                if (grantBranchList.Count == 0)
                {
                    sql.Append("AND 1 = 2 ");
                }
                else
                {
                    var sBranchNoList = string.Join(",", grantBranchList.Select(b => $"'{(b ?? string.Empty).Replace("'", "''")}'"));
                    sql.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0})", sBranchNoList);
                }
            }
            // Targets are the left side, so a target month with no sales still appears with zero
            // actuals, and an unknown code leaves code_name null.
            sql.Append(
@"GROUP BY a.branch_no, CONVERT(CHAR(7), a.oper_date, 120)
) b ON a.year_month = b.oper_date AND a.code_id = b.branch_no
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.code_id = c.branch_no
");
            return sql.ToString();
        }

        /// <summary>
        /// The totals row sums columns produced by GetSqlString, so these aliases must keep
        /// matching those column names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return
@"SUM(target_sale_amt) AS target_sale_amt, SUM(target_profit_amt) AS target_profit_amt,
SUM(sale_amt) AS sale_amt, SUM(profit_amt) AS profit_amt,
SUM(net_sale_amt) AS net_sale_amt, SUM(net_profit_amt) AS net_profit_amt";
        }
        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }
    }
}
