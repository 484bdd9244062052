/*
 * Builds SQL for a per-purchase-order report and tells the group report base which columns to
 * group by and which to sum. GetSqlString first builds an inner query that totals PO detail
 * quantity per sheet, limited to a required date range and the caller's filters, and closes it
 * with GROUP BY. It then joins the PO header, each approved PI sheet whose voucher_no refers to
 * the order, PI totals per order, and branch, supplier and operator names.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单执行状况 
    /// </summary>
    public partial class PurOrderStatusSummaryAppService : BaseGroupReportAppService<PurOrderStatusSummaryDTO>
    {
        /// <summary>
        /// 汇总字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "branch_no", "sheet_no" };
        }

        /// <summary>
        /// Keys name output columns of the SQL built below; each value wraps a SUM over that
        /// column.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                { "real_qty", new SumExpression("SUM(real_qty)") },
                { "sheet_amt", new SumExpression("SUM(sheet_amt)") },
                { "pi_total_amt", new SumExpression("SUM(pi_total_amt)") },
                { "diff_amt", new SumExpression("SUM(diff_amt)") },
                { "pi_qty", new SumExpression("SUM(pi_qty)") },
                { "pi_amt", new SumExpression("SUM(pi_amt)") }
            };
        }

        /// <summary>
        /// Example of the PI joins: a PO of 1000 with approved PI sheets of 300 and 200 yields two
        /// rows. Each row has its own pi_amt and pi_qty but the same pi_total_amt of 500 and
        /// diff_amt of 500. A PO with no PI yields one row with NULL PI columns and a NULL
        /// diff_amt. Stop id, name and date are filled only for status '3'.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            // Unlike the filters below, the date range is always part of the query, so @begin_date
            // and @end_date must be bound.
            sqlBuilder.Append(@"SELECT a.sheet_no, a.order_status, a.branch_no, d.branch_name, a.supcust_no, e.sup_name,
a.sheet_amt, t.real_qty, s1.pi_total_amt, a.sheet_amt - s1.pi_total_amt AS diff_amt,
a.valid_date, a.oper_id, f.oper_name, a.oper_date, a.confirm_man, g.oper_name AS confirm_name, a.work_date,
CASE a.order_status WHEN '3' THEN a.modified_id ELSE '' END stop_id,
CASE a.order_status WHEN '3' THEN h.oper_name ELSE '' END stop_name,
CASE a.order_status WHEN '3' THEN a.modified_date ELSE NULL END stop_date,
c.sheet_no AS pi_sheet_no, c.branch_no AS pi_branch_no, t1.branch_name AS pi_branch_name,
c.sheet_amt AS pi_amt, b.pi_qty, c.work_date AS pi_work_date, t2.oper_name AS pi_confirm_name,
CASE a.order_status
  WHEN '0' THEN '未处理'
  WHEN '1' THEN '部分处理'
  WHEN '2' THEN '已处理'
  WHEN '3' THEN '已终止'
  ELSE ''
END AS status_type
FROM (
SELECT a.sheet_no, SUM(b.real_qty) AS real_qty
FROM t_pm_sheet_master a WITH(NOLOCK)
INNER JOIN t_pm_sheet_detail b WITH(NOLOCK) ON a.sheet_no = b.sheet_no
WHERE a.trans_no = 'PO' AND a.approve_flag = '1'
AND a.work_date BETWEEN @begin_date AND @end_date
");
            // Filters are appended inside the inner query before its GROUP BY, so they choose
            // which PO sheets are totalled.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append("AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append("AND a.supcust_no LIKE @supcust_no ");
            }
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append("AND a.sheet_no LIKE @sheet_no ");
            }
            if (conditions.ContainsKey("order_Status"))
            {
                // The status is inlined only when it is exactly "0" to "3" after trimming; any
                // other value, empty included, adds no filter.
                var status = conditions["order_Status"].ToObject<string>().Trim();
                if (status == "0" || status == "1" || status == "2" || status == "3")
                {
                    sqlBuilder.AppendFormat("AND a.order_status = '{0}' ", status);
                }
            }

            //权限，门店即为总公司
            var grantBranchs = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // A null list adds no branch restriction, while an empty list forces no rows with 1 =
            // 2.
            if (grantBranchs != null)
            {
                if (grantBranchs.Count == 0)
                {
                    sqlBuilder.Append("AND 1 = 2 ");
                }
                else
                {
                    // Each code is wrapped in single quotes, so ["0001","0002"] becomes
                    // '0001','0002', and is matched against the first four characters of
                    // branch_no.
                    sqlBuilder.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", String.Join(",", grantBranchs.Select(b => String.Format("'{0}'", b))));
                }
            }
            
            // Must follow all filters because it closes the inner query t. Joins b and c give one
            // row per approved PI whose voucher_no starts with 'PO' and equals this order. s1 sums
            // their sheet_amt separately, so pi_total_amt is not repeated into a larger sum by
            // those rows.
            sqlBuilder.Append(@"GROUP BY a.sheet_no) t
INNER JOIN t_pm_sheet_master a WITH(NOLOCK) ON t.sheet_no = a.sheet_no

LEFT JOIN (
  SELECT a.sheet_no, a.voucher_no, SUM(b.real_qty) AS pi_qty
  FROM t_pm_sheet_master a WITH(NOLOCK)
  INNER JOIN t_pm_sheet_detail b WITH(NOLOCK) ON a.sheet_no = b.sheet_no
  WHERE a.trans_no = 'PI'
  AND a.approve_flag = '1'
  AND LEFT(a.voucher_no, 2) = 'PO'
  GROUP BY a.sheet_no, a.voucher_no
) b ON a.sheet_no = b.voucher_no
LEFT JOIN t_pm_sheet_master c WITH(NOLOCK) ON b.sheet_no = c.sheet_no

LEFT JOIN (
  SELECT voucher_no, SUM(sheet_amt) AS pi_total_amt
  FROM t_pm_sheet_master WITH(NOLOCK)
  WHERE trans_no = 'PI'
  AND approve_flag = '1'
  AND LEFT(voucher_no, 2) = 'PO'
  GROUP BY voucher_no
) s1 ON a.sheet_no = s1.voucher_no

LEFT JOIN t_bd_branch_info d WITH(NOLOCK) ON a.branch_no = d.branch_no
LEFT JOIN t_bd_supcust_info e WITH(NOLOCK) ON a.supcust_no = e.supcust_no AND e.supcust_flag = 'S'
LEFT JOIN t_sys_operator f WITH(NOLOCK) ON a.oper_id = f.oper_id
LEFT JOIN t_sys_operator g WITH(NOLOCK) ON a.confirm_man = g.oper_id
LEFT JOIN t_sys_operator h WITH(NOLOCK) ON a.modified_id = h.oper_id
LEFT JOIN t_bd_branch_info t1 WITH(NOLOCK) ON c.branch_no = t1.branch_no
LEFT JOIN t_sys_operator t2 WITH(NOLOCK) ON c.confirm_man = t2.oper_id ");
            return sqlBuilder.ToString();
        }

    }

}
