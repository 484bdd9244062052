using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Core.Interface;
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
    public class PurOrderStatusSummaryAppService : BaseGroupReportAppService<PurOrderStatusSummaryDTO>
    {
        /// <summary>
        /// 汇总字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Rows are grouped per order within a branch. Each order can produce several rows, one
            // per linked receipt.
            return new List<string>() { "branch_no", "sheet_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            return new List<string>();
        }

        /// <summary>
        /// All six columns are summed here, unlike GetSumSqlString, which averages the order-level
        /// columns.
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
        /// The inner subquery t selects approved POs within the date range, and every filter is
        /// applied inside it. Each order then yields one row per approved PI sheet linked through
        /// voucher_no, or a single row when none is linked.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlBuilder = new StringBuilder();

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
            // Filters must be appended before the GROUP BY text below, because they belong to the
            // inner subquery's WHERE.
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
            // The status is inlined only when it is exactly "0" to "3". Any other value, including
            // blank, adds no status filter.
            if (conditions.ContainsKey("order_Status"))
            {
                var status = conditions["order_Status"].ToObject<string>().Trim();
                if (status == "0" || status == "1" || status == "2" || status == "3")
                {
                    sqlBuilder.AppendFormat("AND a.order_status = '{0}' ", status);
                }
            }

            //权限，门店即为总公司
            var grantBranchs = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // A null list means no branch restriction. An empty list returns no rows. Otherwise,
            // for example, "0101" and "0102" become IN ('0101','0102') against the first four
            // characters of branch_no.
            if (grantBranchs != null)
            {
                if (grantBranchs.Count == 0)
                {
                    sqlBuilder.Append("AND 1 = 2 ");
                }
                else
                {
                    sqlBuilder.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", String.Join(",", grantBranchs.Select(b => String.Format("'{0}'", b))));
                }
            }
            
            // b has one row per approved PI sheet whose voucher_no starts with "PO", and c
            // supplies that sheet's header. s1 totals sheet_amt per order, so diff_amt is NULL
            // when no approved PI exists.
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

        /// <summary>
        /// Order-level values repeat on every receipt row, so they are averaged to count once per
        /// group, while receipt values are summed. An order of 500 with receipts of 200 and 150
        /// gives sheet_amt 500, pi_amt 350 and diff_amt 150.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"AVG(real_qty) AS real_qty, AVG(sheet_amt) AS sheet_amt,
AVG(pi_total_amt) AS pi_total_amt, AVG(diff_amt) AS diff_amt,
SUM(pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no, sheet_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();

            // A missing or unparseable begin date falls back to 1900-01-01.
            DateTime beginDate = new DateTime(1900, 1, 1);
            if (conditions.ContainsKey("beginDate"))
            {
                var beginDateString = conditions["beginDate"].ToString().Trim();
                DateTime parsedBeginDate;
                if (DateTime.TryParse(beginDateString, out parsedBeginDate))
                {
                    beginDate = parsedBeginDate;
                }
            }
            parms.Add(new SqlParameter("@begin_date", beginDate));

            // A missing or unparseable end date falls back to 9000-01-01.
            DateTime endDate = new DateTime(9000, 1, 1);
            if (conditions.ContainsKey("endDate"))
            {
                var endDateString = conditions["endDate"].ToString().Trim();
                DateTime parsedEndDate;
                if (DateTime.TryParse(endDateString, out parsedEndDate))
                {
                    endDate = parsedEndDate;
                }
            }
            // Only the day of the end date is kept, and the time is forced to 23:59:59 so the
            // whole day is included.
            parms.Add(new SqlParameter("@end_date", new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)));

           
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // sheet_no is wrapped in "%" on both sides, so it matches anywhere in the number.
                // branch_no and supcust_no match only as prefixes.
                parms.Add(new SqlParameter("@sheet_no", "%" + conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }
    }

    public class PurOrderStatusSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// sheet_no
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 状态,0 未处理,1 部分处理,2 已处理,3 已终止
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// real_qty is the total real_qty over all detail lines of the order.
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_total_amt { get; set; }

        /// <summary>
        /// 差异
        /// </summary>
        public decimal? diff_amt { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 制单人姓名
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 制单时间
        /// </summary>
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string confirm_name { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 作废人
        /// </summary>
        public string stop_id { get; set; }

        /// <summary>
        /// 作废人姓名
        /// </summary>
        public string stop_name { get; set; }

        /// <summary>
        /// 作废时间
        /// </summary>
        public DateTime? stop_date { get; set; }

        /// <summary>
        /// 采购订单sheet_no
        /// </summary>
        public string pi_sheet_no { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string pi_branch_no { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string pi_branch_name { get; set; }

        /// <summary>
        /// 采购订单金额
        /// </summary>
        public decimal? pi_amt { get; set; }

        /// <summary>
        /// 采购订单数量
        /// </summary>
        public decimal? pi_qty { get; set; }

        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string pi_confirm_name { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime? pi_work_date { get; set; }

        /// <summary>
        /// status_type is the text label for order_status, and it is empty for any value other than
        /// "0" to "3".
        /// </summary>
        public string status_type { get; set; }
    }
}
