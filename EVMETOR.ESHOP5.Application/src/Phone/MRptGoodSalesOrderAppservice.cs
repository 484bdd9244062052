/*
 * Builds a per-item sales ranking query over t_da_jxc_daysum and its parameters. GetSqlString
 * appends a LIKE filter for branch, brand or class only when that condition holds non-blank text,
 * and GetParams binds the matching parameter under the same test, so each parameter the WHERE
 * clause names is bound and no other. Both date keys are required, and the permission fragments go
 * into the WHERE clause rather than into join conditions.
 */
using System;
using System.Collections.Generic; 
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptGoodSalesOrderAppservice : BasePhoneReportAppService<MRptGoodSalesOrderDTO>
    {
        /// <summary>
        /// 按商品汇总日结(t_da_jxc_daysum)的销量(批发+前台-退货+赠送)、销售额与毛利；门店、品牌、类别按给出的条件前缀匹配，
        /// 另按操作员的门店与类别、品牌授权限定
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The collected filters are spliced into {0} after the date range, so each appended
            // piece must read as a continuation of the WHERE clause.
            var where = new System.Text.StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND A.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND B.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_cls") && !string.IsNullOrEmpty(conditions["item_cls"].ToObject<string>().Trim()))
            {
                where.Append(" AND B.item_clsno like @item_cls");
            }
            where.Append(GrantByBranch("A", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            // With no branch table joined, the branch permission fragment above is built against
            // alias A. Example for sale_qty: so_qty 2, pos_qty 5, pos_ret_qty 1 and pos_send_qty 1
            // give 7; isnull keeps one null column from nulling a row's sum. Profit here is
            // avg_profit_amt alone, without kb_amt2, and no trade_type filter applies.
            return string.Format(@" SELECT A.item_no, B.item_name,
sum(isnull(A.so_qty,0) + isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0)) AS sale_qty,
sum(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)) AS sale_amt,
sum(isnull(A.avg_profit_amt,0)) AS profit_amt
FROM t_da_jxc_daysum A with(nolock)
INNER join t_bd_item_info B with(nolock) on B.item_no = A.item_no
WHERE A.oper_date between @beginDate and @endDate {0}
GROUP BY A.item_no, B.item_name ", where);
        }

      
        /// <summary>
        /// Builds only the parameters the conditions call for, matching the filters that
        /// GetSqlString appended.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Both keys must exist, or the request fails with an exception before any parameter is
            // built.
            if (!conditions.ContainsKey("beginDate") || !conditions.ContainsKey("endDate"))
            {
                throw new System.Exception("请选择时间条件进行查询！");
            }
            var nowTime = new DateTime?(DateTime.Now);
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime min = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    min = beginDate.Value;
                }
                param.Add(new SqlParameter("@beginDate", min) { SqlDbType = System.Data.SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime max = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date at or after now is clamped to nowTime.
                    if (System.DateTime.Compare(endDate.Value, System.DateTime.Now) >= 0)
                    {
                        if (nowTime.HasValue)
                        {
                            max = nowTime.Value;
                        }
                        else
                        {
                            max = endDate.Value;
                        }
                    }
                    else
                    {
                        // A past midnight end date is extended to 23:59:59 so the last day is
                        // counted whole; one with a time part is used as is.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            max = endDate.Value;
                        }
                        else
                        {
                            max = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                param.Add(new SqlParameter("@endDate", max) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each filter value is trimmed and given a trailing % to suit the LIKE prefix test
                // in the SQL; for example, brand 05 becomes 05% and matches 0501.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand and class codes allow 20 characters, against 8 for the branch.
                param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 20 });
            }
            if (conditions.ContainsKey("item_cls") && !string.IsNullOrEmpty(conditions["item_cls"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_cls", conditions["item_cls"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 20 });
            }
            return param;
        }

        /// <summary>
        /// No default sort expression here.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
