/*
 * Produces the SQL text and parameters for a per-branch sales chart drawn from the daily summary
 * table t_da_jxc_daysum. GetSqlString splices permission fragments from the base class into the
 * query, and GetParams binds the date range and optional branch filters that the query references
 * in every case, so the two methods must stay in step. Each row gives a branch's sales, its profit
 * less approved AO cash amounts, a profit rate, and sumamt, the total sales across all branches
 * that pass the same filters.
 */
using System;
using System.Collections.Generic; 
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptChartBranchStartSellAppService : BasePhoneReportAppService<MRptChartBranchStartSellDTO>
    {
      
        /// <summary>
        /// Both placeholders occur twice, once inside the sumamt subquery and once in the outer
        /// query, and both scopes use the aliases B and C that the permission fragments are built
        /// against.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, 
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // D holds one ao_amt per branch, and that value repeats on every joined daysum row, so
            // MAX takes it once where SUM would multiply it. Example: sales 1000, avg_profit_amt
            // plus kb_amt2 summing to 200, and ao_amt 50 give profit_amt 150 and profit_rate 0.2,
            // because the rate divides the profit before the ao deduction; it is 0 when sales are
            // 0. The sumamt subquery is uncorrelated, so every row carries the same total.
            var sqlString = @" SELECT a.branch_no,C.branch_name,
sum(A.so_amt + pos_amt - pos_ret_amt ) as sale_amt,
isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) - MAX(isnull(ao_amt,0)) AS profit_amt,
CASE ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt), 0) 
WHEN 0 THEN 0  
ELSE isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) / ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt), 0)  END AS profit_rate,
--总营业额
(SELECT sum(sd.so_amt + sd.pos_amt - sd.pos_ret_amt ) FROM t_da_jxc_daysum sd with(nolock)
INNER join t_bd_item_info B with(nolock) on B.item_no = sd.item_no  
{0}
INNER JOIN t_bd_branch_info C with(nolock)
on sd.branch_no=C.branch_no AND C.trade_type in ('0','3','8','1')  {1}
WHERE  sd.oper_date 
between @beginDate and @endDate AND (@branch_no is null or sd.branch_no like @branch_no)
and not (sd.pos_qty = 0 and sd.pos_amt = 0 and sd.pos_ret_qty = 0 and sd.pos_send_qty = 0 and sd.so_qty = 0 and sd.so_amt = 0 )
AND  (@branch_clsno is null or C.branch_clsno=@branch_clsno) )AS sumamt
FROM t_da_jxc_daysum A with(nolock)  
INNER join t_bd_item_info B with(nolock) on B.item_no = a.item_no  
{0}
INNER join t_bd_branch_info C with(nolock) on a.branch_no = C.branch_no AND C.trade_type in ('0','3','8','1')  {1}
LEFT join (SELECT a.branch_no,ao_amt = sum(case a.trans_no when 'AO' then (fee_amount*inout_flag) Else 0 end) 
		   FROM t_fm_cash_master a with(nolock) INNER join t_fm_cash_detail b with(nolock) on a.sheet_no = b.sheet_no
		   WHERE a.approve_flag='1' and a.work_date between @beginDate and @endDate 
		   group by a.branch_no) D on A.branch_no = D.branch_no
WHERE 1=1 AND A.oper_date between @beginDate and @endDate AND (@branch_no is null or A.branch_no like @branch_no)
and not (A.pos_qty = 0 and pos_amt = 0 and pos_ret_qty = 0 and pos_send_qty = 0 and so_qty = 0 and so_amt = 0 )
AND  (@branch_clsno is null or C.branch_clsno=@branch_clsno)
GROUP BY A.branch_no,C.branch_name 
                ";

            // The class and brand fragments are joined into one string for {0}, so both land in
            // the ON clause of the item join B.
            var brandStrSql = this.GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            StringBuilder brandBuilder = new StringBuilder();
            brandBuilder.Append(brandStrSql);

            var brandSql = this.GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            brandBuilder.Append(brandSql);

            // The branch fragment for {1} lands after the trade_type test in the ON clause of the
            // branch join C.
            var brandStrOrder = this.GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            StringBuilder brandOrderBuilder = new StringBuilder();
            brandOrderBuilder.Append(brandStrOrder);

            // string.Format fills every occurrence of each placeholder; a literal brace added to
            // the SQL would need doubling, or Format throws.
            var sbSql = string.Format(sqlString, brandBuilder, brandOrderBuilder);

            return sbSql;

        }
        /// <summary>
        /// Binds all four parameters even when a condition is absent or blank, using DBNull,
        /// because the SQL names each one and its is-null tests switch a filter off when the value
        /// is NULL. A NULL date bound makes BETWEEN never match, so a missing date yields no rows.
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
                    // An end date at or after the current moment is clamped to nowTime, which is
                    // captured once at the top.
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
                        // A past end date at exactly midnight is widened to 23:59:59 so the whole
                        // day counts; one with a time part is kept as given. Example: a past day
                        // at 00:00 becomes 23:59:59, so a row stamped 15:00 that day still
                        // matches.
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
                // A trailing % makes the query's LIKE a prefix match: 01 becomes 01% and matches
                // 0101 and 0102.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                param.Add(new SqlParameter("@branch_no", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                // branch_clsno is compared with = in the SQL, so no wildcard is added.
                param.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                param.Add(new SqlParameter("@branch_clsno", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return param;
        }

        /// <summary>
        /// An empty string, so this report supplies no sort expression of its own.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
