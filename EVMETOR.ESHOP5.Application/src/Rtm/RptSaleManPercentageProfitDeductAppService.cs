/*
 * Builds the SQL for a report of gross-profit commission per four-digit store, salesperson and
 * item, plus the totals, sort and parameter pieces the report base class asks for. GetSqlString
 * joins per-salesperson sales with commission rows, then adds store-wide sales and commission
 * totals as denominators for the ratio columns. GetWhereCondition builds one shared filter whose
 * clauses each begin with "AND " and whose salesperson clause holds a {0} column placeholder, so
 * the same text serves the sales subquery and the commission subquery. GetParams adds a value for
 * each @name these filters emit, under the same condition-key tests.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManPercentageProfitDeductAppService : BaseReportAppService<RptSaleManPercentageProfitDeductDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strSQL = new StringBuilder();
            // Subquery a sums sales per item, salesperson and the first four characters of the
            // store number, so sub-stores roll up to their four-digit store. Quantity subtracts
            // returns and adds sent items, and profit is net amount minus cost price times that
            // quantity; the inner item join lets the class and brand filters work. Each ratio
            // divides only when its denominator is non-zero, otherwise it is 0: commission 30 on
            // profit 200 gives profit_deduct_rate 0.15, and 500 sold out of a store total of 5000
            // gives branch_amt_rate 0.1.
            strSQL.Append(@"SELECT a.item_no, a.branch_no, a.sale_id, a.sale_qty, a.sale_amt, a.profit_amt,
b.item_name, b.unit_no, b.item_size, c.branch_name, d.sale_name, e.plan_no,
ISNULL(e.deduct_amt, 0) AS profit_deduct_amt, ISNULL(e.break_amt, 0) AS break_amt,
CASE WHEN ISNULL(a.profit_amt, 0) <> 0 THEN ISNULL(e.deduct_amt, 0) / a.profit_amt ELSE 0 END AS profit_deduct_rate,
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
  SUM(a.pos_amt - a.pos_ret_amt) AS sale_amt,
  SUM(a.pos_amt - a.pos_ret_amt - a.cost_price * (a.pos_qty - a.pos_ret_qty + a.pos_send_qty)) AS profit_amt
  FROM t_da_saleman_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            string strFilter = this.GetWhereCondition(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (strFilter.Length > 0)
            {
                // Substring(3) drops the first clause's leading "AND", and AppendFormat fills {0}
                // with sale_id, e.g. "AND a.item_no LIKE @item_no AND a.{0} = @sale_id " becomes
                // "WHERE  a.item_no LIKE @item_no AND a.sale_id = @sale_id ". Because the filter
                // is used as a format string, any other unescaped brace in it makes this call
                // throw.
                strSQL.AppendFormat("WHERE " + strFilter.Substring(3), "sale_id");
            }
            // Subquery e is inner-joined on store, item and salesperson, so only sales with type B
            // commission rows that carry a plan number appear, once per plan. Rows with an empty
            // sale_id add their profit_amt into deduct_amt, while break_amt sums profit_amt only
            // from rows that have a sale_id.
            strSQL.Append(@"GROUP BY a.item_no, a.sale_id, LEFT(a.branch_no, 4)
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
  AND a.deduct_type = 'B'
");
            // plan_no and deduct_type narrow only the commission subquery; because it is
            // inner-joined, sales rows without a matching plan drop out as well.
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                strSQL.Append("AND a.plan_no LIKE @plan_no ");
            }
            if (conditions.ContainsKey("deduct_type") && !string.IsNullOrEmpty(conditions["deduct_type"].ToObject<string>().Trim()))
            {
                strSQL.Append("AND a.deduct_type = @deduct_type ");
            }
            // The shared filter keeps its leading AND here, after the fixed WHERE, with {0} set to
            // the flow's sale_man column, so its date, item, store and grant clauses also limit
            // commission rows.
            if (strFilter.Length > 0)
            {
                strSQL.AppendFormat(strFilter, "sale_man");
            }
            // strFilter2 repeats only the date range, without a leading AND, because subqueries f
            // and g have no item join; f takes it after WHERE and g after its existing conditions.
            // Store totals therefore cover all items and salespeople in the range.
            string strFilter2 = string.Empty;
            if (conditions.ContainsKey("beginDate"))
            {
                string beginDate = conditions["beginDate"].ToString().Trim();
                DateTime dtBegin;
                if (DateTime.TryParse(beginDate, out dtBegin))
                {
                    strFilter2 = string.Format("a.oper_date >= '{0:yyyy-MM-dd}' ", dtBegin);
                }
            }
            if (conditions.ContainsKey("endDate"))
            {
                string endDate = conditions["endDate"].ToString().Trim();
                DateTime dtEnd;
                if (DateTime.TryParse(endDate, out dtEnd))
                {
                    if (strFilter2.Length > 0)
                        strFilter2 += "AND ";
                    strFilter2 += string.Format("a.oper_date <= '{0:yyyy-MM-dd}' ", dtEnd);
                }
            }
            strSQL.Append(@"GROUP BY LEFT(a.branch_no, 4), a.item_no, a.sale_man, a.deduct_type, a.plan_no
) e ON a.item_no = e.item_no AND a.branch_no = e.branch_no AND a.sale_id = e.sale_man
LEFT JOIN (
  SELECT LEFT(a.branch_no, 4) AS branch_no,
  SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS branch_sale_qty,
  SUM(a.pos_amt - a.pos_ret_amt) AS branch_sale_amt
  FROM t_da_saleman_daysum a WITH(NOLOCK)
");
            // Subquery f is left-joined, so a store with no sales in the range gets a null total
            // and its quantity and amount ratios fall to 0.
            if (strFilter2.Length > 0)
            {
                strSQL.AppendFormat("WHERE {0} ", strFilter2);
            }
            // Subquery g totals commission of types A to G per four-digit store, adding profit_amt
            // to deduct_amt on every row, and serves as the denominator of branch_deduct_rate.
            strSQL.Append(@"GROUP BY LEFT(a.branch_no, 4)
) f ON a.branch_no = f.branch_no
LEFT JOIN (
  SELECT LEFT(a.branch_no, 4) AS branch_no,
  SUM(a.deduct_amt + ISNULL(a.profit_amt, 0)) AS branch_deduct_amt
  FROM t_da_saleman_deduct_flow a WITH(NOLOCK)
  WHERE ISNULL(a.plan_no, '') <> ''
  AND a.deduct_type IN ('A','B','C','D','E','F','G')
");
            if (strFilter2.Length > 0)
            {
                strSQL.AppendFormat("AND {0} ", strFilter2);
            }
            strSQL.Append(@"GROUP BY LEFT(a.branch_no, 4)
) g ON a.branch_no = g.branch_no");
            return strSQL.ToString();
        }

        /// <summary>
        /// Returns clauses that each start with "AND ", or an empty string when no condition
        /// applies. The salesperson clause keeps a literal {0}, so the result must go through a
        /// format call before it is valid SQL.
        /// </summary>
        private string GetWhereCondition(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strFilter = new StringBuilder();
            if (conditions.ContainsKey("beginDate"))
            {
                string beginDate = conditions["beginDate"].ToString().Trim();
                DateTime dtBegin;
                if (DateTime.TryParse(beginDate, out dtBegin))
                {
                    strFilter.AppendFormat("AND a.oper_date >= '{0:yyyy-MM-dd}' ", dtBegin);
                }
            }
            if (conditions.ContainsKey("endDate"))
            {
                string endDate = conditions["endDate"].ToString().Trim();
                DateTime dtEnd;
                if (DateTime.TryParse(endDate, out dtEnd))
                {
                    strFilter.AppendFormat("AND a.oper_date <= '{0:yyyy-MM-dd}' ", dtEnd);
                }
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strFilter.Append("AND a.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strFilter.Append("AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strFilter.Append("AND a.{0} = @sale_id ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strFilter.Append("AND b.item_clsno LIKE @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strFilter.Append("AND b.item_brand LIKE @item_brand ");
            }
            // resultflag marks that the filter was already reduced to the never-true clause, so
            // SetItemGrant is then skipped.
            bool resultflag = false;

            //获取当前操作员有权限的门市列表
            var lstBranchNo = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // A null list adds no store clause and leaves stores unrestricted; an empty list
            // clears every clause built so far and substitutes a condition that is never true.
            if (lstBranchNo != null)
            {
                if (lstBranchNo.Count == 0)
                {
                    resultflag = true;
                    strFilter.Clear();
                    strFilter.Append("AND 1 = 2 ");
                }
                else
                {
                    // Stores are compared on their first four characters, matching the subquery
                    // grouping; e.g. 0101 and 0102 give IN ('0101','0102').
                    strFilter.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", string.Join(",", lstBranchNo.Select(x => string.Format("'{0}'", x))));
                }
            }
            // 根据组织结构获取销售权限  返回值控制: true 组织结构不为空 false 组织结构为空
            if (!resultflag && !this.SetItemGrant(currentOperId, strFilter))
            {
                resultflag = true;
                strFilter.Clear();
                strFilter.Append("AND 1 = 2 ");
            }
            return strFilter.ToString();
        }

        /// <summary>
        /// 获取合计tr字符串
        /// </summary>
        /// <returns>合计tr字符串</returns>
        protected override string GetSumSqlString()
        {
            // The totals row sums only the commission and break amounts; the ratio columns are not
            // totalled.
            return @"SUM(profit_deduct_amt) AS profit_deduct_amt,SUM(break_amt) AS break_amt";
        }

        /// <summary>
        /// 获取默认排序字符
        /// </summary>
        /// <returns>默认排序字符</returns>    
        protected override string GetDefaultSort()
        {
            return "branch_no,sale_id,item_no";
        }

        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <param name="conditions">查询条件字典</param>
        /// <param name="time">计算执行时间</param>
        /// <returns>查询参数列表</returns>	
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Store, class and brand values get a trailing % for prefix matching, item and plan
            // are wrapped in % on both sides, and salesperson and type match exactly; the sale_man
            // condition feeds @sale_id.
            List<SqlParameter> lstParam = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("deduct_type") && !string.IsNullOrEmpty(conditions["deduct_type"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@deduct_type", conditions["deduct_type"].ToObject<string>().Trim()));
            }
            return lstParam;
        }
    }
}
