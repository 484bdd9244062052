/*
 * Builds the salesperson profit report from the daily salesperson summary table, grouping rows by
 * four-character store prefix, full warehouse number and salesperson. GetSqlString adds a WHERE
 * clause for each condition that HasCondition accepts, and GetParams binds a parameter for the
 * same conditions under the same test, so each clause finds its parameter. Store grants and data
 * rights are written into the SQL as literal lists rather than bound. GetSumSqlString totals the
 * columns that the grouped query produces.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Parameters and totals for the salesperson profit report.
    /// </summary>
    public class RptSalemanProfitAppService : BaseReportAppService<RptSalemanProfitDTO>
    {
        /// <summary>
        /// 营业员日汇总（t_da_saleman_daysum，同按毛利提成报表）按门店（四位）、仓库（完整编号）、营业员汇总：
        /// 数量 = 销售 - 退货 + 赠送，金额 = 销售 - 退货，毛利 = 金额 - 成本价 × 数量；门店与数据权限同业务员提成报表
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Figures are computed per summary row before summing, so each row's own cost_price
            // applies: for 10 sold, 2 returned, 1 given, amount 80 and cost 5, quantity is 9 and
            // profit is 80 - 45 = 35.
            string sql = @"
SELECT LEFT(a.branch_no, 4) AS branch_no, c.branch_name, a.branch_no AS ck_branch_no, ck.branch_name AS ck_branch_name,
       a.sale_id, d.sale_name,
       SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS sale_qty,
       SUM(a.pos_amt - a.pos_ret_amt) AS sale_amt,
       SUM(a.pos_amt - a.pos_ret_amt - a.cost_price * (a.pos_qty - a.pos_ret_qty + a.pos_send_qty)) AS sale_profit
FROM t_da_saleman_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON c.branch_no = LEFT(a.branch_no, 4)
LEFT JOIN t_bd_branch_info ck WITH(NOLOCK) ON ck.branch_no = a.branch_no
LEFT JOIN t_rm_saleman d WITH(NOLOCK) ON d.sale_id = a.sale_id
WHERE 1=1 {0}
GROUP BY LEFT(a.branch_no, 4), c.branch_name, a.branch_no, ck.branch_name, a.sale_id, d.sale_name";
            // Each clause starts with AND so it can follow WHERE 1=1; the built text replaces the
            // {0} placeholder.
            StringBuilder where = new StringBuilder();
            if (HasCondition(conditions, "beginDate")) where.Append(" AND a.oper_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) where.Append(" AND a.oper_date <= @endDate ");
            // GetParams adds a trailing %, so a four-character store number matches every
            // warehouse under it.
            if (HasCondition(conditions, "branch_no")) where.Append(" AND a.branch_no LIKE @branch_no");
            // The clause uses @sale_id, the name GetParams binds for the sale_man condition.
            if (HasCondition(conditions, "sale_man")) where.Append(" AND a.sale_id LIKE @sale_id");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND b.item_clsno LIKE @item_clsno");

            // The returned grant list is spliced into the SQL as text inside IN(...).
            string branchfilter = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 and head-office logins (branch 0000 without area login) see every
            // store; any other login with an empty grant list gets 1=2 and so no rows.
            if (currentOperId != "1001" && (currentBranchNo != "0000" || isAreaLogin))
            {
                where.Append(string.IsNullOrEmpty(branchfilter) ? " AND 1=2" : " AND left(a.branch_no,4) IN(" + branchfilter + ")");
            }

            DataRightType rightType;
            string dataRightCode;
            // The grant check always runs, but its result only filters rows when
            // UsePriceDataAuthorization returns true.
            bool dataGrant = CheckDataGrant(currentOperId, out rightType, out dataRightCode);
            if (UsePriceDataAuthorization())
            {
                if (!dataGrant)
                {
                    where.Append(" AND 1=2");
                }
                else if (rightType == DataRightType.Brand)
                {
                    where.AppendFormat(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1"
                        ? " AND (b.item_brand IN({0})) " : " AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightCode);
                }
                else if (rightType == DataRightType.Class)
                {
                    where.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightCode);
                }
            }
            return string.Format(sql, where);
        }

        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        protected override string GetSumSqlString()
        {
            // Each alias must match a column alias in the grouped query.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(sale_profit) AS sale_profit";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> retList = new List<SqlParameter>();
            // A blank beginDate adds no parameter, and GetSqlString then adds no lower bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime formatBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    formatBeginDate = beginDate.Value;
                }
                retList.Add(new SqlParameter("@beginDate", formatBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Used only when endDate reads back as null, keeping the upper end open.
                DateTime formatEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //endDate为今天，最长时间为现在，否则为endDate的23.59
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        formatEndDate = time.Value;
                    }
                    else
                    {
                        // Unlike the sale-flow report, any end date before today is always moved
                        // to 23:59:59 past its given value, even when it already carries a time.
                        // For example, 2-Mar 10:00 becomes 3-Mar 09:59:59.
                        formatEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                retList.Add(new SqlParameter("@endDate", formatEndDate));

            }

            #region 模糊查询字段
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // The condition key is sale_man, but it is bound as @sale_id and matched anywhere in
            // the value, not only as a prefix.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The surrounding % wildcards match the salesperson id anywhere in the value.
                retList.Add(new SqlParameter("@sale_id", "%" + conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            #endregion


            return retList;
        }

        protected override string GetDefaultSort()
        {
            // This is the four-character store alias from the query, not the full warehouse
            // number.
            return "branch_no";
        }

    }
}
