/*
 * Builds the SQL and parameters for a payment summary by salesman and payment way. An inner query
 * filters t_rm_payflow and totals the signed, coin_rate-converted amount for each salesman and
 * payment way; the outer query joins payment and salesman names onto each total. Filters,
 * payment-way rules and branch scope all go into the inner WHERE. The inner GROUP BY is appended
 * only after all of them, so any new clause must come before that step. GetParams binds a
 * parameter under the same key test as each filter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleManPayWaySumAppService : BaseReportAppService<RptSaleManPayWaySumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // The branch table is joined only inside the inner query, where the branch_clsno
            // filter needs it. Rows from different branches with the same salesman and payment way
            // fall into one total. Amounts are signed before summing: two sale rows of 100 and one
            // 'B' row of 30, all with a null coin_rate, total 170.
            sql.Append(@"SELECT t.pay_way, t.sale_man, t.pay_amount, c.pay_name, d.sale_name
FROM (
SELECT a.pay_way, a.sale_man,
SUM(CASE a.sell_way WHEN 'B' THEN -a.pay_amount ELSE a.pay_amount END * ISNULL(a.coin_rate, 1)) AS pay_amount
FROM t_rm_payflow a WITH(NOLOCK)
LEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON a.branch_no = b.branch_no
WHERE 1 = 1
");
            // Each filter is added only when its key exists and its trimmed value is non-empty,
            // matching the test in GetParams, so clause and parameter always appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The sheet_no condition filters flow_no by prefix, because GetParams appends % to
                // its value.
                sql.Append(" AND a.flow_no LIKE @sheet_no ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.oper_id LIKE @oper_id ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.sale_man LIKE @sale_man ");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.sell_way=@sell_way ");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters 5 to 8 of flow_no with pos_no exactly: for flow_no
                // 'ABCD1234XYZ', LEFT 8 gives 'ABCD1234' and RIGHT 4 gives '1234'.
                sql.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no ");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // A record with no branch match has a null branch_clsno and fails this filter.
                sql.Append(" AND b.branch_clsno LIKE @branch_clsno ");
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.rdm_no like @rdm_no");
            }
            #region New Version
            // With both keys absent, pay_way is empty and the flag is false, so the else branch
            // below hides 'SHC' rows.
            string pay_way = string.Empty; bool hasGiftCheckSum = false;
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                pay_way = conditions["pay_way"].ToObject<string>().Trim();
            }
            if (conditions.ContainsKey("hasGiftCheckSum"))
            {
                // Only the exact trimmed text "1" turns the flag on.
                hasGiftCheckSum = conditions["hasGiftCheckSum"].ToObject<string>().Trim() == "1";
            }
            if (pay_way.Length > 0)  //如果查询条件指定要查询某种支付方式
            {
                if (pay_way == "SPY")
                {
                    // 'SPY' widens to this fixed set of four codes, and @pay_way is not
                    // referenced.
                    sql.Append(" AND a.pay_way in ('SPY','SUP','SWX','SZF') ");
                }
                else if (pay_way == "SHC" && !hasGiftCheckSum)
                {
                    //指定要查礼券支票，但无查礼券支票的付款方式权限
                    sql.Append(" AND 1 = 2 ");
                }
                else
                {
                    // Any other code, including 'SHC' when the flag is on, is matched exactly
                    // through @pay_way.
                    sql.Append(" AND a.pay_way = @pay_way ");
                }
            }
            else //如果查询条件没有指定要查询某种支付方式
            {
                // With the flag on and no pay_way given, no payment-way filter is added.
                if (!hasGiftCheckSum) sql.Append(" AND a.pay_way <> 'SHC' ");

            }
            #endregion


            // The grant string is placed into the SQL text rather than bound, so it must already
            // be valid SQL where it lands: a single value after = and a comma list inside IN(...).
            string grantBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction. In every other case an empty grant string
            // adds 1=2, so the inner query and the whole summary return no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        // A record is kept when its first four characters name a branch headed by
                        // the grant value, or name the grant value itself when that branch has
                        // trade_type '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //如果只是门店总部
                            sql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranches + " or (trade_type = '1' and branch_no =" + grantBranches + ") )");
                        }
                        else
                        {
                            // A branch that is not a header totals only its own records.
                            sql.AppendFormat(" AND a.branch_no={0}", grantBranches);
                        }
                    }
                    else
                    {
                        sql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //如果是大区登录
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        // On an area login, a record must be in the granted list, and its
                        // four-character prefix must not be a trade_type '1' branch.
                        sql.AppendFormat(" AND a.branch_no IN({0})", grantBranches);
                        sql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //一级总部
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        // The grant string only decides the empty-result case here. Records are
                        // kept when their four-character prefix is neither a branch with a header
                        // other than '0000' nor a trade_type '1' branch.
                        sql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sql.Append(" AND 1=2");
                    }
                }
            }
            // Closes the inner query. Names are joined after grouping, so the totals stay one per
            // salesman and payment way, and a pair with no payment or salesman row keeps a null
            // name. pay_flag sits in the ON clause for the same reason. The \r\n sequences only
            // break lines in the SQL text.
            sql.Append(" GROUP BY a.sale_man, a.pay_way) t\r\nLEFT JOIN t_bd_payment_info c WITH(NOLOCK) ON t.pay_way = c.pay_way AND c.pay_flag = '0'\r\nLEFT JOIN t_rm_saleman d WITH(NOLOCK) ON t.sale_man = d.sale_id");
            return sql.ToString();
        }


        /// <summary>
        /// Totals the outer pay_amount column, which already holds signed, converted group sums.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(pay_amount) AS pay_amount";
        }
        

        protected override string GetDefaultSort()
        {
            // Orders by salesman and then by payment way; both are outer output columns.
            return "sale_man,pay_way";
        }

        /// <summary>
        /// Builds one parameter for each active filter under the same key test as GetSqlString.
        /// hasGiftCheckSum needs none, because it only chooses literal SQL.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                // When the token yields no date, the start falls back to a far-past constant,
                // leaving the range open.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (d.HasValue)
                {
                    beginDate = d.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (d.HasValue)
                {
                    endDate = d.Value;
                    // A date with no time is widened to 23:59:59.997 of that day (midnight plus
                    // one day minus 3 ms). For a SQL Server datetime column this is the last value
                    // before the next midnight, so the <= test includes the whole day. The
                    // far-future fallback is never widened.
                    if (endDate.TimeOfDay == TimeSpan.Zero)
                    {
                        endDate = endDate.AddDays(1).AddMilliseconds(-3);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes LIKE a prefix match, so '0012' becomes '0012%'. sell_way,
                // pos_no and pay_way are bound without %, because their clauses use =.
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }
    }
}
