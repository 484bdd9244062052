/*
 * Builds the SQL for a daily reconciliation report. For each four-character branch prefix,
 * cashier, day and payment code, it sets the amounts taken at the till against the amounts on
 * approved hand-in sheets. GetSqlString fills a fixed SQL template with WHERE clauses built from
 * three sources: the request conditions, the caller's branch permissions and the Automatic_payment
 * setting. GetParams supplies a SqlParameter for each @name those clauses use. Both methods test
 * the condition keys in the same way, so a parameter is added exactly when its placeholder text is
 * appended. GetSumSqlString and GetDefaultSort give the totals columns and the sort column.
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
    /// 交款日结对账单
    /// </summary>
    public class RptJKRecordCDDetailAppService : BaseReportAppService<RptJKRecordCDDetailDTO>
    {
        /// <summary>
        /// Settings service read on each GetSqlString call to decide whether the 'CRD' payment code
        /// joins the codes counted from the till side.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// Placeholders are filled by position: {0} filters the till flow rows (t1), {1} filters
        /// the hand-in rows (t2), {2} is the outer WHERE over the joined rows c, and {3} and {4}
        /// are optional extra OR terms in the jamount sum and the c_diff test.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            // t1 sums flows per branch prefix, cashier, day (yyyy-mm-dd via CONVERT style 121) and
            // code; t2 sums approved hand-in details on the same keys. The FULL OUTER JOIN keeps
            // days where only one side has rows, and each key CASE takes t1's value when present,
            // else t2's. pay_amount counts sell_way A as positive and B and D as negative, scaled
            // by rate unless pay_flag is '1'. c_diff is 0 for the listed codes; otherwise it is
            // t2's payin_amount minus pay_amount, so till 500 against hand-in 480 gives -20.
            string SqlString = @" 
SELECT    c.branch_no ,c.oper_date ,c.pay_amount ,t3.pay_name ,c.sale_amount ,c.casher_id ,c.branch_name,c.casher_name,
c.payin_amount ,c.c_diff
          FROM     
( SELECT    pay_name ,pay_way FROM      t_bd_payment_info WHERE     ( t_bd_payment_info.pay_flag IN ( '0', '1', '6' ) )) AS t3 ,

 (
		  select (case when t1.branch_no is null then t2.branch_no else t1.branch_no end) as branch_no,
		  (case when t1.oper_date is null then t2.oper_date else t1.oper_date end) as oper_date,
		  isnull(t1.pay_amount,0) as pay_amount,
		  isnull(t1.sale_amount,0) as sale_amount,
		  (case when t1.branch_name is null then t2.branch_name else t1.branch_name end) as branch_name,
		  (case when t1.casher_id is null then t2.casher_id else t1.casher_id end) as casher_id,
		   (case when t1.casher_name is null then t2.casher_name else t1.casher_name end) as casher_name,
		   isnull(t1.jamount,0) + ISNULL(t2.payin_amount, 0) AS payin_amount,
		   (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) as pay_way,
		   (( CASE WHEN (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'SAV'
		    OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'VIP'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'CFP'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'ZFB'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'WXF'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'LEP'
                                  {4}
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'WZF' 
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'SWX'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'SZF'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'SUP'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'MT'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'EL'
                                  OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'BD'
		     THEN isnull(t1.pay_amount,0) ELSE ISNULL(t2.payin_amount, 0)END ) - isnull(t1.pay_amount,0) ) AS c_diff

		  from
                    ( SELECT    LEFT(t_rm_payflow.branch_no, 4) AS branch_no ,
								t_bd_branch_info.branch_name AS branch_name,
                                t_rm_payflow.oper_id AS casher_id ,
                                t_sys_operator.oper_name AS casher_name,
                                CONVERT(CHAR(10), t_rm_payflow.oper_date, 121) AS oper_date ,
                                ( SUM(CASE t_rm_payflow.pay_flag 
                                WHEN '1'  
                                THEN (CASE t_rm_payflow.sell_way
                                        WHEN 'A'
                                        THEN t_rm_payflow.pay_amount                                            
                                        WHEN 'B'
                                        THEN -t_rm_payflow.pay_amount                                             
                                        WHEN 'D'
                                        THEN -t_rm_payflow.pay_amount                                            
                                        ELSE 0
                                      END)
                                ELSE (CASE t_rm_payflow.sell_way
                                        WHEN 'A'
                                        THEN t_rm_payflow.pay_amount
                                             * t_bd_payment_info.rate
                                        WHEN 'B'
                                        THEN -t_rm_payflow.pay_amount
                                             * t_bd_payment_info.rate
                                        WHEN 'D'
                                        THEN -t_rm_payflow.pay_amount
                                             * t_bd_payment_info.rate
                                        ELSE 0
                                      END) END) ) AS pay_amount ,
                                ( SUM(CASE WHEN t_rm_payflow.pay_way = 'BZ'
                                                OR t_rm_payflow.pay_way = 'CZ'
                                                OR t_rm_payflow.memo = '收订金'
                                                OR t_rm_payflow.memo = '退订金'
                                                OR dbo.t_rm_payflow.memo = '#挂账回款'
                                           THEN 0
                                           ELSE ( CASE t_rm_payflow.sell_way
                                                    WHEN 'A' THEN pay_amount
                                                    WHEN 'B' THEN -pay_amount
                                                    WHEN 'D' THEN -pay_amount
                                                    ELSE 0
                                                  END )
                                      END) ) AS sale_amount ,
                                SUM(CASE WHEN t_rm_payflow.pay_way = 'SAV'
                                              OR t_rm_payflow.pay_way = 'CFP'
                                              OR t_rm_payflow.pay_way = 'VIP'
                                              OR t_rm_payflow.pay_way = 'ZFB'
                                              OR t_rm_payflow.pay_way = 'WXF'
                                              OR t_rm_payflow.pay_way = 'LEP'
                                              OR t_rm_payflow.pay_way = 'SWX'
                                              OR t_rm_payflow.pay_way = 'SZF'
                                              OR t_rm_payflow.pay_way = 'SUP'
                                              {3}
                                              OR t_rm_payflow.pay_way = 'WZF'
                                              OR t_rm_payflow.pay_way = 'MT'
                                              OR t_rm_payflow.pay_way = 'EL'
                                              OR t_rm_payflow.pay_way = 'BD'
                                         THEN ( CASE t_rm_payflow.sell_way
                                                  WHEN 'A' THEN pay_amount
                                                  WHEN 'B' THEN -pay_amount
                                                  WHEN 'D' THEN -pay_amount
                                                  ELSE 0
                                                END )
                                         ELSE 0
                                    END) AS jamount ,
                                REPLACE(t_rm_payflow.pay_way, 'LEV', 'RMB') AS pay_way --将零钱包存款也要作为人民币
                      FROM      t_rm_payflow 
                                INNER JOIN  t_bd_payment_info ON t_rm_payflow.pay_way = t_bd_payment_info.pay_way
                                LEFT JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = LEFT(t_rm_payflow.branch_no, 4)
                                LEFT JOIN t_sys_operator ON  t_sys_operator.oper_id = t_rm_payflow.oper_id
                      {0}
                      GROUP BY  LEFT(t_rm_payflow.branch_no, 4) ,
								t_bd_branch_info.branch_name,
                                t_rm_payflow.oper_id ,
                                t_sys_operator.oper_name,
                                CONVERT(CHAR(10), t_rm_payflow.oper_date, 121) ,
                                REPLACE(t_rm_payflow.pay_way, 'LEV', 'RMB') --将零钱包存款也要作为人民币                                
                      
                    ) AS t1
                    FULL OUTER  JOIN ( SELECT LEFT(t_rm_payin_master.branch_no, 4) AS branch_no ,
                                        t_rm_payin_detail.casher_id AS casher_id ,

										t_bd_branch_info.branch_name AS branch_name,
                                        t_sys_operator.oper_name AS casher_name,

                                        CONVERT(CHAR(10), t_rm_payin_master.selldate, 121) AS oper_date ,
                                        SUM(t_rm_payin_detail.amount
                                            * t_rm_payin_detail.par_value
                                            * t_rm_payin_detail.rate) AS payin_amount ,
                                        t_rm_payin_detail.pay_way AS pay_way
                                 FROM   t_rm_payin_master 
                                        INNER JOIN t_rm_payin_detail ON t_rm_payin_master.sheet_no = t_rm_payin_detail.sheet_no

										LEFT JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = LEFT(t_rm_payin_master.branch_no, 4)
                                        LEFT JOIN t_sys_operator ON  t_sys_operator.oper_id = t_rm_payin_detail.casher_id

                                 {1}                                    
                                        
                                 GROUP BY LEFT(t_rm_payin_master.branch_no, 4) ,
                                        t_rm_payin_detail.casher_id ,

	                           t_bd_branch_info.branch_name,
                                t_sys_operator.oper_name,

                                        CONVERT(CHAR(10), t_rm_payin_master.selldate, 121) ,
                                        t_rm_payin_detail.pay_way
                               ) AS t2 ON ( t1.branch_no = t2.branch_no )
                                          AND ( t1.oper_date = t2.oper_date )
                                          AND ( t1.pay_way = t2.pay_way )
                                          AND t1.casher_id = t2.casher_id
 ) c
          {2} ";

            //根据参数载入条件
            StringBuilder sbCondition = new StringBuilder();
            // Filters for t2. Its text keeps a literal {0} that is filled with the optional
            // ",'CRD'" before the string goes into the template.
            StringBuilder sbTppCondition = new StringBuilder();
            // Outer filters over the joined rows c. Its first term pairs each row with t3, which
            // supplies the payment name.
            StringBuilder sbBranchGrantCondition = new StringBuilder();

            // These fixed terms keep sbCondition non-empty, so ConditionString always gets the
            // WHERE 1=1 prefix; the other two builders also start with fixed terms.
            sbCondition.Append(" AND t_bd_payment_info.pay_flag IN ( '0', '1', '6' )");
            // Codes removed from the till side before grouping, so they reach none of pay_amount,
            // sale_amount or jamount.
            sbCondition.Append(" AND t_rm_payflow.pay_way NOT IN ( 'CHG', 'GIF', 'DJF', 'LEP' )");
            // Flow rows whose flow_no starts with 'PT' are left out of every till sum.
            sbCondition.Append(" AND LEFT(t_rm_payflow.flow_no, 2) <> 'PT'");

            // Only hand-in sheets with approve_flag '1' count.
            sbTppCondition.Append(" AND t_rm_payin_master.approve_flag = '1'");
            // Hand-in rows for these codes are dropped, so their handed-in amount in payin_amount
            // comes only from jamount on the till side.
            sbTppCondition.Append(" AND t_rm_payin_detail.pay_way NOT IN ('SAV', 'CFP', 'VIP', 'ZFB','WXF','LEP','WZF','MT','EL','BD','SZF','SWX','SUP'{0})");

            // The comma join between t3 and c becomes an inner join through this term. Rows whose
            // code has no t3 entry with pay_flag 0, 1 or 6 drop out, and 'GZH' rows are removed
            // here.
            sbBranchGrantCondition.Append(" AND c.pay_way = t3.pay_way");
            sbBranchGrantCondition.Append(" AND t3.pay_way <> 'GZH' ");

            // The flow side compares a yyyy-mm-dd string with a DateTime parameter, so SQL Server
            // converts the string to midnight of that day. The 23:59:59 end bound from GetParams
            // therefore keeps the whole last day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND convert(char(10),t_rm_payflow.oper_date,121) >= @beginDate ");
                // Style 120 cut to CHAR(10) gives the same yyyy-mm-dd text as style 121, so both
                // sides filter on the same calendar day.
                sbTppCondition.Append(" AND convert(char(10),t_rm_payin_master.selldate,120) >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND convert(char(10),t_rm_payflow.oper_date,121) <= @endDate ");
                sbTppCondition.Append(" AND convert(char(10),t_rm_payin_master.selldate,120) <= @endDate ");
            }


            // Prefix match: GetParams appends '%', so "01" matches every branch number starting
            // with "01" on both sides.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
                sbTppCondition.Append(" AND t_rm_payin_master.branch_no LIKE @branch_no");
            }
            // Cashier filter, also a prefix match. The flow side tests oper_id and the hand-in
            // side tests casher_id, the two columns the FULL OUTER JOIN pairs.
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.oper_id LIKE @casher_no");
                sbTppCondition.Append(" AND t_rm_payin_detail.casher_id LIKE @casher_no");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // Filtering on 'RMB' also picks up 'LEV' flows, because t1 groups them under
                // 'RMB'. The hand-in side has no such mapping and matches the code exactly.
                sbCondition.Append(" AND (t_rm_payflow.pay_way = @pay_way OR REPLACE(t_rm_payflow.pay_way, 'LEV', 'RMB') = @pay_way)");
                sbTppCondition.Append(" AND t_rm_payin_detail.pay_way = @pay_way");
            }

            //权限设置
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction. Every other operator gets one of the
            // filters below, and an empty grantBranch adds "1=2" so the query returns no rows.
            if (currentOperId != "1001")
            {
                // For a login branch other than "0000", grantBranch is spliced into the SQL text
                // exactly as GetGrantBranch returns it.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A branch accepted by IsBranchHeader sees every branch whose
                        // branch_header equals grantBranch, plus the grantBranch row itself when
                        // its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbBranchGrantCondition.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // Any other branch sees only the prefix equal to grantBranch.
                            sbBranchGrantCondition.Append(" AND left(c.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        sbBranchGrantCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // With "0000" and an area login, grantBranch is used as the contents of an IN
                    // list, and branches with trade_type '1' are then removed.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbBranchGrantCondition.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                        sbBranchGrantCondition.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbBranchGrantCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // With "0000" and no area login, grantBranch is only tested for emptiness. The
                    // filter drops branches with a branch_header other than "0000" and branches
                    // with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbBranchGrantCondition.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbBranchGrantCondition.Append(" AND 1=2");
                    }
                }
            }

            #region 支付方式：自动交款支付（微信&支付宝）
            // Optional 'CRD' terms for the c_diff test ({4}), the jamount sum ({3}) and the
            // hand-in exclusion list. They stay empty unless Automatic_payment is "1".
            string autopayCondition1 = "";
            string autopayCondition2 = "";
            string autopayCondition3 = "";
            // Only the text "1" enables the terms; any other value leaves 'CRD' handled like an
            // ordinary hand-in code.
            string Automatic_payment = sysSetSrv.GetSystemValByVarId("Automatic_payment", "1");//自动交款支付（微信&支付宝）
            if (Automatic_payment == "1")
            {
                // With these set, 'CRD' till amounts count into jamount and so into payin_amount,
                // its c_diff becomes 0, and its hand-in rows are dropped.
                autopayCondition1 = "OR (case when t1.pay_way is null then t2.pay_way else t1.pay_way end) = 'CRD'";
                autopayCondition2 = "OR t_rm_payflow.pay_way = 'CRD'";
                autopayCondition3 = ",'CRD'";
            }
            #endregion

            // Supplies {0}. TppConditionString and BranchGrantConditionString below supply {1} and
            // {2}.
            string ConditionString = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            string TppConditionString = sbTppCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbTppCondition.ToString()) : "";
            if (!string.IsNullOrEmpty(TppConditionString))
            {
                // This must run before the final Format. string.Format does not re-scan its
                // arguments, so an unfilled {0} here would reach SQL Server as literal text.
                TppConditionString = string.Format(TppConditionString, autopayCondition3);
            }
            string BranchGrantConditionString = sbBranchGrantCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbBranchGrantCondition.ToString()) : "";

            // Argument order matters: autopayCondition2 fills {3} in the jamount sum and
            // autopayCondition1 fills {4} in the c_diff test. The template has no other braces, so
            // only these five placeholders change.
            string QueryString = string.Format(SqlString, ConditionString, TppConditionString, BranchGrantConditionString, autopayCondition2, autopayCondition1);
            return QueryString;
        }

        /// <summary>
        /// Totals over the four numeric columns. The aliases match the RptJKRecordCDDetailDTO
        /// property names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pay_amount) AS pay_amount,SUM(sale_amount) AS sale_amount,
                     SUM(payin_amount) AS payin_amount,SUM(c_diff) AS c_diff";
        }

        /// <summary>
        /// The default order is by the four-character branch prefix the query outputs.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        #region 设置条件的参数

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();

            // A non-empty value that converts to null falls back to 1900-01-01, which leaves the
            // lower bound effectively open.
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
                // If the conversion gives null, the bound stays at 9999-01-01. An end date of
                // today or later, with time set, uses time. Otherwise the day is stretched to
                // 23:59:59, so an end date of yesterday covers all of yesterday.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime nowDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // DateTime.Now.Date is local midnight today, so any end value on today or
                    // later takes this branch.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        nowDate = time.Value;
                    }
                    else
                    {
                        nowDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", nowDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and given a trailing '%' for the LIKE prefix match: " 0101
                // " becomes "0101%".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                // Same prefix rule for the cashier: "10" becomes "10%".
                paras.Add(new SqlParameter("@casher_no", conditions["casher_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // No '%' is added because both pay_way filters use equality.
                paras.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }

            return paras;
        }

        #endregion
    }
}
