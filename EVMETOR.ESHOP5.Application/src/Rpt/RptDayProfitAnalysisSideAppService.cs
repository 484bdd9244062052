/*
 * Builds the SQL and parameters for a daily profit report grouped by branch, day and sale way, for
 * the shared report base class to run. GetSqlString emits each optional filter only when its
 * condition is present and non-blank, and GetParams adds the parameter under the same test, so the
 * two methods must stay in step. GetSumSqlString gives the totals row and GetDefaultSort the row
 * order, and both refer to the row query's aliases by name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Daily profit by sale way (购销/联营/扣率代销) per branch and day.
    /// </summary>
    public class RptDayProfitAnalysisSideAppService : BaseReportAppService<RptDayProfitAnalysisSideDTO>
    {
        /// <summary>
        /// Totals row sums four of the row query's aliases by name, so renaming an alias there must
        /// be mirrored here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }

        /// <summary>
        /// 行查询：日进销存 t_da_jxc_daysum 按门店、日期、经营方式的销售与毛利（同类别日毛利报表的口径），条件与 GetParams 相同
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A whitespace-only value counts as absent. These tests match the ones in GetParams
            // that add @branch_no, @item_clsno and @sale_way, so each placeholder has a bound
            // parameter.
            string where = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where += " AND d.branch_no like @branch_no";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where += " AND b.item_clsno LIKE @item_clsno";
            }
            // sale_way is compared with the raw item_sup_flag code, not with the label text the
            // query returns in that column.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                where += " AND d.item_sup_flag = @sale_way";
            }
            where += GrantByBranch("d", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Sale amount is wholesale plus POS sales minus POS returns, with nulls as zero, and
            // it is inlined by concatenation into several expressions below.
            const string amt = "(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))";
            // A null flag counts as 'A', which keeps the stored average profit. Any other flag,
            // 'C' included, takes amount times the item's sup_rate. Example: amount 100 with
            // sup_rate 0.2 gives profit 20, and the cost column gives 80.
            const string profit = "(case isnull(d.item_sup_flag,'A') when 'A' then d.avg_profit_amt else " + amt + "*isnull(b.sup_rate,0) end)";
            // Quantity includes pos_send_qty, but the amount does not. avg_percent divides summed
            // profit by summed amount and is 0 when the amount sums to 0. Rows where none of the
            // four quantities is non-zero are dropped. Grouping on isnull(flag,'A') merges null
            // and 'A' rows.
            return @"select d.branch_no, i.branch_name, d.oper_date,
                    (case isnull(d.item_sup_flag,'A') when 'A' then '购销' when 'C' then '联营' else '扣率代销' end) as item_sup_flag,
                    sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) as sale_qty,
                    sum(" + amt + @") as sale_amt,
                    sum(case isnull(d.item_sup_flag,'A') when 'A' then d.avg_cost_amt else " + amt + @"*(1-isnull(b.sup_rate,0)) end) as avg_cost_amt,
                    sum(" + profit + @") as avg_profit_amt,
                    (case sum(" + amt + ") when 0 then 0 else sum(" + profit + ")/sum(" + amt + @") end) as avg_percent
                from t_da_jxc_daysum d left join t_bd_branch_info i on d.branch_no=i.branch_no
                    left join t_bd_item_info b on b.item_no=d.item_no
                where d.oper_date between @beginDate and @endDate
                    AND (d.so_qty<>0 or d.pos_qty<>0 or d.pos_send_qty<>0 or d.pos_ret_qty<>0)" + where + @"
                GROUP BY d.branch_no, i.branch_name, isnull(d.item_sup_flag,'A'), d.oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();

            //表示不限日期
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // A missing, blank or unparsable-to-null date keeps the default bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null)
                {
                    beginDate = begin.Value;
                }
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    // An end day of today or later is replaced by the caller's time when one is
                    // given. Otherwise the end moves to 23:59:59 of that day, so the whole day
                    // falls inside the BETWEEN.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match. For example, branch_no '01'
                // matches every branch number starting with '01'.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // No wildcard is added here because sale_way is tested with equality.
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }
}
