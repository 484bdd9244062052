/*
 * Builds the SQL for a per-cashier hand-in summary. For each four-character branch prefix and
 * cashier over the whole date range, it sets till takings against approved hand-in sheets and
 * splits the difference into over and short amounts. GetSqlString fills a fixed template with
 * filters from three sources: the request, the caller's branch permissions and the
 * Automatic_payment setting. GetParams supplies values for the @names those filters use, under the
 * same key tests. Unlike the daily report, rows are not split by day or payment code, hand-in
 * amounts are not scaled by rate, and there is no pay_way filter.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 收款员交款统计表
    /// </summary>
    public class RptJKRecordCDSumAppService : BaseReportAppService<RptJKRecordCDSumDTO>
    {
        /// <summary>
        /// Read on each GetSqlString call to decide whether 'CRD' joins the codes counted from the
        /// till side.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// In the pay_amount sum the WHEN arms are tried in order. A pay_flag '1' row adds
        /// pay_amount as stored, whatever its sell_way. Otherwise B and D subtract it and A adds it
        /// (except 'GZH'), with no rate. The rate-based ELSE is reached only for other sell_ways,
        /// and then yields 0. Placeholders: {0} flow filter, {1} hand-in filter, {2} outer WHERE,
        /// {3} extra other_amt term.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            // c_diff = amount + other_amt - pay_amount. For example, till 1000, other_amt 300 and
            // hand-in 650 give c_diff -50, short_money 50 and long_money 0. The other_amt column
            // shows 950, because the output adds the hand-in amount. The LEFT JOIN drops cashiers
            // who have hand-in sheets but no flow rows.
            string SqlString = @" 
SELECT  t1.branch_no ,
        branch_name = t1.branch_name ,
        t1.casher_id ,
        casher_name = t1.casher_name ,
        t1.pay_amount AS pay_amount ,
        t1.other_amt + ISNULL(t2.amount, 0) AS other_amt ,
        ISNULL(t2.amount, 0) AS amount ,
        ( CASE WHEN ( ISNULL(t2.amount, 0) + ISNULL(t1.other_amt, 0) - ISNULL(t1.pay_amount, 0) ) > 0
               THEN ISNULL(t2.amount, 0) + ISNULL(t1.other_amt, 0) - ISNULL(t1.pay_amount, 0)
               ELSE 0
          END ) AS long_money ,
        ( CASE WHEN ( ISNULL(t2.amount, 0) + ISNULL(t1.other_amt, 0) - ISNULL(t1.pay_amount, 0) ) < 0
               THEN ( ISNULL(t1.pay_amount, 0) - ISNULL(t1.other_amt, 0) ) - ISNULL(t2.amount, 0)
               ELSE 0
          END ) AS short_money ,
        ( ISNULL(t2.amount, 0) + ISNULL(t1.other_amt, 0) - ISNULL(t1.pay_amount, 0) ) AS c_diff
FROM    ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
					br.branch_name AS branch_name,
                    a.oper_id AS casher_id ,
                    o.oper_name AS casher_name,
                    SUM(CASE WHEN b.pay_flag = '1' THEN a.pay_amount
                             --WHEN ( a.sell_way = 'B' OR a.sell_way = 'D') THEN -b.rate * a.pay_amount
                            WHEN ( a.sell_way = 'B' OR a.sell_way = 'D') THEN -a.pay_amount
                             --WHEN a.sell_way = 'A' THEN ( CASE WHEN a.pay_way IN ( 'GZH' ) THEN 0 ELSE b.rate * a.pay_amount END )
                                WHEN a.sell_way = 'A' THEN ( CASE WHEN a.pay_way IN ( 'GZH' ) THEN 0 ELSE  a.pay_amount END )
                        ELSE (CASE a.sell_way
                                WHEN 'A'
                                THEN a.pay_amount
                                        * b.rate
                                WHEN 'B'
                                THEN -a.pay_amount
                                        * b.rate
                                WHEN 'D'
                                THEN -a.pay_amount
                                        * b.rate
                                ELSE 0
                                END)
                        END) AS pay_amount ,
                    SUM(CASE WHEN a.pay_way = 'SAV'
                                  OR a.pay_way = 'CFP'
                                  OR a.pay_way = 'VIP'
                                  OR a.pay_way = 'ZFB'
                                  OR a.pay_way = 'WXF'
                                  OR a.pay_way = 'LEP'
                                  OR a.pay_way = 'SWX'
                                  OR a.pay_way = 'SZF'
                                  OR a.pay_way = 'SUP'
                                  {3}
                                  OR a.pay_way = 'WZF'
                                  OR a.pay_way = 'MT'
                                  OR a.pay_way = 'EL'
                                  OR a.pay_way = 'BD'
                             THEN ( CASE a.sell_way
                                      WHEN 'A' THEN pay_amount
                                      WHEN 'B' THEN -pay_amount
                                      WHEN 'D' THEN -pay_amount
                                      ELSE 0
                                    END )
                             ELSE 0
                        END) AS other_amt
          FROM      t_rm_payflow a 
                    INNER JOIN t_bd_payment_info b ON a.pay_way = b.pay_way
                    LEFT JOIN t_bd_branch_info br ON br.branch_no = LEFT(a.branch_no, 4)
                    LEFT JOIN t_sys_operator o ON o.oper_id=a.oper_id         
          {0}          
          GROUP BY  LEFT(a.branch_no, 4) ,br.branch_name, a.oper_id,o.oper_name
        ) AS t1
        LEFT JOIN ( SELECT  LEFT(a.branch_no, 4) AS branch_no ,
                            b.casher_id AS casher_id ,
                            --ISNULL(SUM(b.amount * b.par_value * b.rate), 0) AS amount
                                ISNULL(SUM(b.amount * b.par_value), 0) AS amount
                    FROM    t_rm_payin_master a 
                            INNER JOIN t_rm_payin_detail b ON a.sheet_no = b.sheet_no 
                    {1}
                    GROUP BY LEFT(a.branch_no, 4) , b.casher_id
                  ) AS t2 ON t1.branch_no = t2.branch_no AND t1.casher_id = t2.casher_id
{2}";

            //根据参数载入条件
            StringBuilder sbCondition = new StringBuilder();
            // Hand-in filters. The literal {0} is filled with the optional ",'CRD'" before this
            // string goes into the template.
            StringBuilder sbTppCondition = new StringBuilder();
            // Outer filters over t1. This stays empty only for operator "1001", and {2} is then
            // left blank.
            StringBuilder sbBranchGrantCondition = new StringBuilder();

            // These fixed terms mean ConditionString and TppConditionString always carry the WHERE
            // 1=1 prefix.
            sbCondition.Append(" AND b.pay_flag IN ( '0', '1', '6' ) ");
            // Excluded codes reach neither pay_amount nor other_amt.
            sbCondition.Append(" AND a.pay_way NOT IN (  'CHG', 'GIF', 'DJF', 'LEP' )");
            // Flow rows whose flow_no starts with 'PT' are left out.
            sbCondition.Append(" AND LEFT(a.flow_no, 2) <> 'PT'");

            // Only hand-in sheets with approve_flag '1' count.
            sbTppCondition.Append(" AND a.approve_flag = '1'");
            // The listed codes are counted only on the till side, through other_amt. The {0} slot
            // adds 'CRD' when Automatic_payment is "1".
            sbTppCondition.Append(" AND b.pay_way NOT IN ( 'SAV', 'CFP', 'VIP', 'ZFB','WXF','LEP','WZF','MT','EL','BD','SWX','SZF','SUP'{0})");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Raw datetimes are compared here, so a date-only begin value starts at midnight
                // and the 23:59:59 end from GetParams keeps the whole last day.
                sbCondition.Append(" AND a.oper_date >= @beginDate ");
                sbTppCondition.Append(" AND a.selldate >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.oper_date <= @endDate ");
                sbTppCondition.Append(" AND a.selldate <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The flow side matches by branch prefix too, and its rows are grouped by the
                // first four characters, and t2 is grouped by the same four-character prefix so
                // the join pairs them.
                sbCondition.Append(" AND a.branch_no LIKE @branch_no");
                sbTppCondition.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                // The cashier filter is a prefix match as well, since GetParams appends '%'; t1
                // and t2 are joined on this cashier value.
                sbCondition.Append(" AND a.oper_id LIKE @casher_no");
                sbTppCondition.Append(" AND b.casher_id LIKE @casher_no");
            }

            //权限设置
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" is unrestricted. For anyone else, an empty grantBranch adds "1=2",
            // so the query returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A branch header sees branches whose branch_header is grantBranch, plus
                        // grantBranch itself when its trade_type is '1'. grantBranch is spliced in
                        // as returned.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbBranchGrantCondition.Append(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // Any other login branch sees only the prefix equal to grantBranch.
                            sbBranchGrantCondition.Append(" AND left(t1.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        sbBranchGrantCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // With "0000" and an area login, grantBranch is used as an IN list and
                        // trade_type '1' branches are removed.
                        sbBranchGrantCondition.Append(" AND left(t1.branch_no,4) IN(" + grantBranch + ")");
                        sbBranchGrantCondition.Append(" AND left(t1.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbBranchGrantCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Only the emptiness of grantBranch matters here. The filter drops
                        // branches whose branch_header is not "0000" and branches with trade_type
                        // '1'.
                        sbBranchGrantCondition.Append(" AND left(t1.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbBranchGrantCondition.Append(" AND 1=2");
                    }
                }
            }

            #region 支付方式：自动交款支付（微信&支付宝）
            // autopayCondition1 fills {3} in the other_amt sum, and autopayCondition2 fills the
            // hand-in exclusion list. Both stay empty unless the setting returns "1".
            string autopayCondition1 = "";
            string autopayCondition2 = "";
            string Automatic_payment = sysSetSrv.GetSystemValByVarId("Automatic_payment", "1");//自动交款支付（微信&支付宝）
            if (Automatic_payment == "1")
            {
                // With 'CRD' enabled, its till amounts count in other_amt as well as pay_amount,
                // and its hand-in rows are dropped.
                autopayCondition1 = "OR a.pay_way = 'CRD'";
                autopayCondition2 = ",'CRD'";
            }
            #endregion

            string ConditionString = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            string TppConditionString = sbTppCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbTppCondition.ToString()) : "";
            if (!string.IsNullOrEmpty(TppConditionString))
            {
                // This must run before the final Format, which does not re-scan its arguments;
                // otherwise {0} would reach SQL Server as literal text.
                TppConditionString = string.Format(TppConditionString, autopayCondition2);
            }
            // An empty builder gives an empty {2}, so the query then has no outer WHERE.
            string BranchGrantConditionString = sbBranchGrantCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbBranchGrantCondition.ToString()) : "";

            // The four arguments fill {0} to {3}; the template has no other braces.
            string QueryString = string.Format(SqlString, ConditionString, TppConditionString, BranchGrantConditionString, autopayCondition1);
            return QueryString;
        }

        /// <summary>
        /// Totals over the six numeric columns. The aliases match the RptJKRecordCDSumDTO property
        /// names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pay_amount) AS pay_amount,SUM(other_amt) AS other_amt,
                     SUM(amount) AS amount,SUM(c_diff) AS c_diff,
                     SUM(long_money) AS long_money,SUM(short_money) AS short_money";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        #region 设置条件的参数

        /// <summary>
        /// A begin date that converts to null becomes 1900-01-01, and an end date that converts to
        /// null becomes 9999-01-01. No pay_way parameter is built, matching the SQL.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime mixDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    mixDate = beginDate.Value;
                }
                paras.Add(new SqlParameter("@beginDate", mixDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime nowDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // Because raw datetimes are compared, using time for an end date of today or
                    // later keeps only flows up to that moment.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        nowDate = time.Value;
                    }
                    else
                    {
                        // An earlier end date is stretched to 23:59:59, so its whole day is
                        // included.
                        nowDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", nowDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // " 0101 " becomes "0101%" for the LIKE prefix match.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@casher_no", conditions["casher_no"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }

        #endregion
    }
}
