/*
 * Builds a per-item sales and profit query over t_da_jxc_daysum and the matching parameter list.
 * GetSqlString inserts the base class's permission fragments into the item and branch joins, and
 * GetParams binds every parameter the SQL names, using NULL to switch off an absent filter. Profit
 * is avg_profit_amt plus kb_amt2 with no AO cash deduction, and the rate is left to
 * MRptChartItemStartSellDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptChartItemStartSellAppService : BasePhoneReportAppService<MRptChartItemStartSellDTO>
    {
        /// <summary>
        /// 按商品汇总日结(t_da_jxc_daysum)的销售额与毛利，条件与授权同门店销售图表(MRptChartBranchStartSellAppService)：
        /// {0} 为商品类别、品牌授权(别名 B)，{1} 为门店授权(别名 C)
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Items come from t_bd_item_info through an inner join, so daysum rows with no
            // matching item are left out. Grouping by item_no and item_name gives one row per
            // item, and rows whose quantities and amounts are all zero do not count. Example: two
            // days of sales, 40 and 60, for one item give sale_amt 100.
            var sqlString = @" SELECT A.item_no, B.item_name,
sum(A.so_amt + pos_amt - pos_ret_amt) AS sale_amt,
isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) AS profit_amt
FROM t_da_jxc_daysum A with(nolock)
INNER join t_bd_item_info B with(nolock) on B.item_no = A.item_no {0}
INNER join t_bd_branch_info C with(nolock) on A.branch_no = C.branch_no AND C.trade_type in ('0','3','8','1') {1}
WHERE A.oper_date between @beginDate and @endDate AND (@branch_no is null or A.branch_no like @branch_no)
and not (A.pos_qty = 0 and pos_amt = 0 and pos_ret_qty = 0 and pos_send_qty = 0 and so_qty = 0 and so_amt = 0 )
AND (@branch_clsno is null or C.branch_clsno=@branch_clsno)
GROUP BY A.item_no, B.item_name ";
            // Both item fragments refer to alias B and are placed after the B join condition.
            string itemGrant = this.GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + this.GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch fragment refers to alias C and follows its trade_type test.
            string branchGrant = this.GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return string.Format(sqlString, itemGrant, branchGrant);
        }

        /// <summary>
        /// All four parameters are always added, NULL for an absent or blank condition. Because
        /// BETWEEN with a NULL bound matches nothing, leaving out either date empties the result.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var nowTime = new DateTime?(DateTime.Now);
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime min = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    min = beginDate.Value;
                }
                param.Add(new SqlParameter("@beginDate", min) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            else
            {
                param.Add(new SqlParameter("@beginDate", DBNull.Value) { SqlDbType = System.Data.SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime max = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date not before the present is replaced by nowTime, which is taken
                    // once at entry.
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
                        // For a past end date, a midnight value is pushed to 23:59:59 so the last
                        // day is included in full, while a value with a time part stays as given.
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
            else
            {
                param.Add(new SqlParameter("@endDate", DBNull.Value) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The % suffix turns the branch code into a prefix for LIKE, so 03 matches 0301
                // and 0302.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                param.Add(new SqlParameter("@branch_no", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                // branch_clsno is matched with = in the SQL and gets no wildcard.
                param.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                param.Add(new SqlParameter("@branch_clsno", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return param;
        }

        /// <summary>
        /// No sort expression is supplied.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
