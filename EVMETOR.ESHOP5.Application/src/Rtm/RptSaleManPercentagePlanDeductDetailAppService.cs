/*
 * Builds the SQL Server query for a per-salesman, per-item commission detail report and the
 * parameters it binds. GetSqlString sums sales from t_da_saleman_daysum and joins them to
 * commission totals from t_da_saleman_deduct_flow. It then divides by branch-wide sales and
 * commission totals to derive the ratio columns. GetWhereCondition produces one filter string that
 * is used twice, with its {0} slot filled by each table's salesman column. GetParams supplies a
 * value for each @ placeholder the filters emit, because both test the same condition keys in the
 * same way. Failed branch or item permission checks replace the whole filter with a clause that
 * matches nothing.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 营业员商品提成明细统计
    /// </summary>
    public class RptSaleManPercentagePlanDeductDetailAppService : BaseReportAppService<RptSaleManPercentagePlanDeductDetailDTO>
    {
        /// <summary>
        /// The result has one row per item, four-character branch prefix, salesman, commission type
        /// and plan, and the INNER JOIN to e drops sales with no plan commission. Each ratio guards
        /// its divisor and yields 0 when that divisor is zero or null: deduct_amt 12 on sale_amt
        /// 300 gives deduct_rate 0.04, and sale_amt 0 gives 0.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"SELECT a.item_no, a.branch_no, a.sale_id, a.sale_qty, a.sale_amt,
b.item_name, b.unit_no, b.item_size, c.branch_name, d.sale_name, e.plan_no,
ISNULL(e.deduct_amt, 0) AS deduct_amt, ISNULL(e.break_amt, 0) AS break_amt,
CASE WHEN ISNULL(a.sale_amt, 0) <> 0 THEN ISNULL(e.deduct_amt, 0) / a.sale_amt ELSE 0 END AS deduct_rate,
CASE WHEN ISNULL(f.branch_sale_qty, 0) <> 0 THEN ISNULL(a.sale_qty, 0) / f.branch_sale_qty ELSE 0 END AS branch_qty_rate,
CASE WHEN ISNULL(f.branch_sale_amt, 0) <> 0 THEN ISNULL(a.sale_amt, 0) / f.branch_sale_amt ELSE 0 END AS branch_amt_rate,
CASE WHEN ISNULL(g.branch_deduct_amt, 0) <> 0 THEN ISNULL(e.deduct_amt, 0) / g.branch_deduct_amt ELSE 0 END AS branch_deduct_rate,
CASE e.deduct_type
  WHEN 'A' THEN '按单个商品销售提成'
  WHEN 'B' THEN '按毛利提成'
  WHEN 'C' THEN '按商品月销售提成'
  WHEN 'D' THEN '按购买数量计算提成'
  WHEN 'E' THEN '按商品销售单价提成'
  WHEN 'F' THEN '按商品零售折扣提成'
  ELSE ''
END AS plan_memo
FROM (
  SELECT a.item_no, a.sale_id, LEFT(a.branch_no, 4) AS branch_no,
  SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS sale_qty,
  SUM(a.pos_amt - a.pos_ret_amt) AS sale_amt
  FROM t_da_saleman_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

            // Computed once and reused for the sales subquery and the commission subquery, so both
            // get the same date, item, branch, salesman and permission filters. The item class and
            // brand filters reference alias b, which is why both subqueries join t_bd_item_info.
            string whereCondition = GetWhereCondition(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (whereCondition.Length > 0)
            {
                // Substring(3) strips the leading "AND" so the clause can follow WHERE, and {0}
                // becomes sale_id, the salesman column of t_da_saleman_daysum. When permissions
                // deny access, this leaves "WHERE 1 = 2".
                sb.AppendFormat("WHERE " + whereCondition.Substring(3),
                    "sale_id"
                );
            }

            // Grouping by LEFT(branch_no, 4) merges every branch sharing a four-character prefix
            // into one row, and the joins to c, e, f and g all match on that prefix. In e, rows
            // with an empty sale_id fold profit_amt into deduct_amt, while other rows report it
            // separately as break_amt. For example, deduct_amt 5 with profit_amt 2 gives 7 and 0
            // without a sale_id, but 5 and 2 with one.
            sb.Append(@"GROUP BY a.item_no, a.sale_id, LEFT(a.branch_no, 4)
) a
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
LEFT JOIN t_rm_saleman d WITH(NOLOCK) ON a.sale_id = d.sale_id
INNER JOIN (
  SELECT LEFT(a.branch_no, 4) AS branch_no, a.item_no, a.sale_man, a.deduct_type, a.plan_no,
  SUM(CASE WHEN ISNULL(a.sale_id, '') = '' THEN a.deduct_amt + ISNULL(a.profit_amt, 0) ELSE a.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(a.sale_id, '') = '' THEN 0.00 ELSE a.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
  WHERE ISNULL(a.plan_no, '') <> ''
  AND a.deduct_type IN ('A','B','C','D','E','F','G')
");

            // plan_no and deduct_type filter only the commission subquery, and GetParams repeats
            // the same key checks so @plan_no and @deduct_type are declared whenever they are
            // referenced.
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sb.Append("AND a.plan_no LIKE @plan_no ");
            }

            if (conditions.ContainsKey("deduct_type") && !string.IsNullOrEmpty(conditions["deduct_type"].ToObject<string>().Trim()))
            {
                sb.Append("AND a.deduct_type = @deduct_type ");
            }

            if (whereCondition.Length > 0)
            {
                // Here the whole string, leading AND included, continues the WHERE already in
                // place, and {0} becomes sale_man, the salesman column of
                // t_da_saleman_deduct_flow.
                sb.AppendFormat(whereCondition,
                    "sale_man"
                );
            }

            // Builds a date-only filter for the branch totals f and g, without a leading AND so it
            // can follow either WHERE or AND. Item, branch, salesman and permission filters are
            // not applied here, so the ratios compare each row with the whole prefix's sales and
            // commission in the period.
            string whereProfitCondition = string.Empty;
            if (conditions.ContainsKey("beginDate"))
            {
                string beginDate = conditions["beginDate"].ToString().Trim();
                DateTime dtBeginDate;
                // An unparseable date is skipped without error, leaving that side of the range
                // open, and the yyyy-MM-dd format drops any time of day.
                if (DateTime.TryParse(beginDate, out dtBeginDate))
                {
                    whereProfitCondition = string.Format("a.oper_date >= '{0:yyyy-MM-dd}' ", dtBeginDate);
                }
            }

            if (conditions.ContainsKey("endDate"))
            {
                string endDate = conditions["endDate"].ToString().Trim();
                DateTime dtEndDate;
                if (DateTime.TryParse(endDate, out dtEndDate))
                {
                    if (whereProfitCondition.Length > 0)
                    {
                        // The two bounds are joined with AND only when both parsed, so with just
                        // an end date the fragment starts directly with the column.
                        whereProfitCondition += "AND ";
                    }
                    whereProfitCondition += string.Format("a.oper_date <= '{0:yyyy-MM-dd}' ", dtEndDate);
                }
            }

            // e is matched on item, branch prefix and salesman, where sale_man in the flow table
            // pairs with sale_id in the sales table.
            sb.Append(@"GROUP BY LEFT(a.branch_no, 4), a.item_no, a.sale_man, a.deduct_type, a.plan_no
) e ON a.item_no = e.item_no AND a.branch_no = e.branch_no AND a.sale_id = e.sale_man
LEFT JOIN (
  SELECT LEFT(a.branch_no, 4) AS branch_no,
  SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS branch_sale_qty,
  SUM(a.pos_amt - a.pos_ret_amt) AS branch_sale_amt
  FROM t_da_saleman_daysum a WITH(NOLOCK)
");
            if (whereProfitCondition.Length > 0)
            {
                sb.AppendFormat("WHERE {0} ", whereProfitCondition);
            }

            // g sums deduct_amt plus profit_amt for every row regardless of sale_id, and that
            // total is the divisor of branch_deduct_rate.
            sb.Append(@"GROUP BY LEFT(a.branch_no, 4)
) f ON a.branch_no = f.branch_no
LEFT JOIN (
  SELECT LEFT(a.branch_no, 4) AS branch_no,
  SUM(a.deduct_amt + ISNULL(a.profit_amt, 0)) AS branch_deduct_amt
  FROM t_da_saleman_deduct_flow a WITH(NOLOCK)
  WHERE ISNULL(a.plan_no, '') <> ''
  AND a.deduct_type IN ('A','B','C','D','E','F','G')
");
            // Unlike f, the g subquery already has a WHERE, so the date fragment is joined with
            // AND here.
            if (whereProfitCondition.Length > 0)
            {
                sb.AppendFormat("AND {0} ", whereProfitCondition);
            }
            sb.Append(@"GROUP BY LEFT(a.branch_no, 4)
) g ON a.branch_no = g.branch_no");

            return sb.ToString();
        }

        /// <summary>
        /// WHERE条件（t_da_saleman_daysum a WITH(NOLOCK) INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no）
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        private string GetWhereCondition(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every fragment starts with "AND " and ends with a space, so fragments concatenate
            // cleanly and callers can either strip or keep the leading AND.
            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate"))
            {
                string beginDate = conditions["beginDate"].ToString().Trim();
                DateTime dtBeginDate;
                if (DateTime.TryParse(beginDate, out dtBeginDate))
                {
                    sbWhere.AppendFormat("AND a.oper_date >= '{0:yyyy-MM-dd}' ", dtBeginDate);
                }
            }

            if (conditions.ContainsKey("endDate"))
            {
                string endDate = conditions["endDate"].ToString().Trim();
                DateTime dtEndDate;
                if (DateTime.TryParse(endDate, out dtEndDate))
                {
                    sbWhere.AppendFormat("AND a.oper_date <= '{0:yyyy-MM-dd}' ", dtEndDate);
                }
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND a.item_no LIKE @item_no ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND a.branch_no LIKE @branch_no ");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // {0} is left for the caller's AppendFormat, which supplies the salesman column
                // name of the table being filtered.
                sbWhere.Append("AND a.{0} = @sale_id ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.item_clsno LIKE @item_clsno ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.item_brand LIKE @item_brand ");
            }

            // 门店权限控制
            bool noData = false;
            // A null list adds no branch restriction. An empty list means no granted branches, so
            // all earlier filters are discarded and replaced by a clause that matches nothing.
            List<string> grantBranchList = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (grantBranchList != null)
            {
                if (grantBranchList.Count == 0)
                {
                    noData = true;
                    sbWhere.Clear();
                    sbWhere.Append("AND 1 = 2 ");
                }
                else
                {
                    // Granted codes are compared with the four-character branch prefix, each
                    // wrapped in single quotes, so a list of two codes gives IN ('0001','0002').
                    sbWhere.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", string.Join(",", grantBranchList.Select(b => string.Format("'{0}'", b))));
                }
            }

            // 品牌、类别权限控制
            if (!noData && !SetItemGrant(currentOperId, sbWhere))
            {
                // When SetItemGrant returns false, the accumulated filters are replaced with 1 =
                // 2. The noData flag skips that call when branch access has already failed.
                noData = true;
                sbWhere.Clear();
                sbWhere.Append("AND 1 = 2 ");
            }

            return sbWhere.ToString();
        }

        protected override string GetSumSqlString()
        {
            // Aggregates the deduct_amt and break_amt columns of GetSqlString's outer SELECT; the
            // ratio columns are not summed.
            return "SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt";
        }

        protected override string GetDefaultSort()
        {
            // These are columns of the outer SELECT built by GetSqlString.
            return "branch_no,sale_id,item_no";
        }

        /// <summary>
        /// 获取自定义参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes branch_no, item_clsno and item_brand prefix matches. item_no
                // and plan_no get % on both sides and match anywhere, while sale_id and
                // deduct_type match exactly.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The condition key is sale_man but the parameter is @sale_id, matching the
                // placeholder GetWhereCondition emits.
                parms.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("deduct_type") && !string.IsNullOrEmpty(conditions["deduct_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@deduct_type", conditions["deduct_type"].ToObject<string>().Trim()));
            }

            // When no filters were given, the list is empty, which matches a query with no @
            // placeholders.
            return parms;
        }
    }
}
