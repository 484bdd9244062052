/*
 * Aggregates rows of the t_rm_payflow table into one row per branch class, four-character branch
 * prefix and operator, with one total per payment way, signed by sell_way. GetSqlString fills the
 * query's {0} slot with a WHERE clause built from the condition dictionary and the caller's branch
 * grant. GetParams reads the same condition keys under identical tests, so every @placeholder
 * added to the SQL gets a parameter and no parameter is left over. GetSumSqlString and
 * GetDefaultSort supply the totals expressions and the ordering as overrides of
 * BaseReportAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Each result row is one operator at one branch prefix. Branch, operator and branch class come
    /// from LEFT JOINs, so rows with no match still appear with null names. sum_pay_RMB nets every
    /// row ('A' plus, 'B' and 'D' minus, other sell_way zero). sum_pay_RMB_CONVERT does the same
    /// but multiplies by coin_rate unless the joined pay_flag is '1', so 10 at coin_rate 7 adds 70.
    /// sum_pay_sj zeroes SAV rows (except the memo matched in the next clause), GZH and CHG rows
    /// and two CFP memos, then subtracts every LEP amount.
    /// </summary>
    public class RptSaleDailyCasherAppService : BaseReportAppService<RptSaleDailyCasherDTO>
    {
        /// <summary>
        /// Each payment column is a SUM over a CASE that picks rows by pay_way, and sometimes by
        /// memo, and signs pay_amount by sell_way. In many columns 'A' adds and 'B' or 'D'
        /// subtracts, while VIP, ZFB, SWX, SZF and SUP negate only 'B'. Example: 100 under
        /// 'CRD'/'A' and 30 under 'CRD'/'B' for one operator give sale_card_BANK = 70. sale_SPay
        /// repeats the SWX, SZF and SUP expressions added together, so it equals sale_SWX +
        /// sale_SZF + sale_SUP for each row.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // 按照查询条件查询出本期所有有效的
            string mainSql = @" 
                 SELECT  c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4)as branch_no,
                         branch_name = br.branch_name,
                         a.oper_id,    
                         oper_name = o.oper_name,
                         sale_cash_RMB  = sum(case 
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD') and sell_way='A' then isnull(pay_amount,0)
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B'and a.memo <> '订金返还') then  isnull(-pay_amount,0)
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B'and a.memo = '订金返还') then  isnull(pay_amount,0) 
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B' or sell_way='D') then isnull(-pay_amount,0)
                             else 0  end )
                             + sum(case a.pay_way when 'LEV' THEN a.pay_amount else 0 end), --加上(零钱包存款)的总额
                         sale_cash_GZH = sum(case 
				                             when a.pay_way='GZH' and a.sell_way='A' then isnull(a.pay_amount,0)
				                             else 0  end ),
			                             sale_cash_GHK=sum(case
				                             when a.pay_way<>'GZH' and a.memo like '%挂账回款' and sell_way='A' then isnull(a.pay_amount,0)
				                             else 0  end ), 
                         sale_cash_HKD  = sum(case 
                             when a.pay_way='HKD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='HKD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_cash_USD  = sum(case 
                             when a.pay_way='USD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='USD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_bill_RMB  = sum(case 
                             when a.pay_way='CHQ' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CHQ' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_BANK  = sum(case 
                             when a.pay_way='CRD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CRD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_SAV  = sum(case 
                             when a.pay_way='SAV' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='SAV' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                        sale_cash_JiCi=sum(case 
                             when a.memo='计次充值' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.memo='计次退单' and a.sell_way='B' then isnull(-a.pay_amount,0)
                             else 0 end),
                        sale_card_SAV1  = sum(case 
                             when a.pay_way='CFP' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CFP' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_SHP  = sum(case 
                             when a.pay_way='SHP' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='SHP' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_VIP  = sum(case 
                             when a.pay_way='VIP' and a.sell_way='A' then isnull(a.pay_amount,0) 
				             when a.pay_way='VIP' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
                         give_cash_RMB  = sum(case 
                             when a.pay_way='GIF' and a.sell_way='C' then isnull(a.pay_amount,0)
                             when a.pay_way='GIF' and a.sell_way='B' then isnull(-a.pay_amount,0)
                             else 0 end ),
                         trade_cash_RMB  = sum(case 
                             when a.pay_way='MOY' and a.sell_way='A' then isnull(a.pay_amount,0)
                             else 0 end ),
                        crd_chg_RMB  = sum(case 
                                     when a.pay_way='RMB' and a.sell_way='D' then isnull(a.pay_amount,0)
                                     else 0 end ),
                         other_payway  = sum(case 
                                     when a.pay_way not in('RMB','ORD', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','CZ','CFP','GZH','LEV','WXF','ZFB','WZF','CHG','SWX','SZF','SUP') and sell_way='A' then isnull(a.pay_amount,0)
                                     when a.pay_way not in('RMB','ORD', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','CZ','CFP','GZH','LEV','WXF','ZFB','WZF','CHG','SWX','SZF','SUP') and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                                     else 0 end ),
                        sale_ZFB  = sum(case 
                             when a.pay_way='ZFB' and a.sell_way='A' then isnull(a.pay_amount,0) 
				             when a.pay_way='ZFB' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
  sale_WZF  = sum(case 
                   			when a.pay_way='WZF' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='WZF' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                            else 0 end ),
   sale_wxf= sum(case 
                             when a.pay_way='WXF' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='WXF' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),  
                        sale_CHG = sum(case 
                                       when a.pay_way='CHG' and a.sell_way='A' then isnull(a.pay_amount,0)
                                       when a.pay_way='CHG' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                                       else 0 end ), 

                        sum_pay_RMB = sum(case sell_way when 'A' then  pay_amount when 'B' then -pay_amount when 'D' then -pay_amount else 0 end),
                        sum_pay_RMB_CONVERT = sum(case b.pay_flag when '1' then (case a.sell_way when 'A' then a.pay_amount when 'B' then -a.pay_amount when 'D' then -a.pay_amount else 0 end) else (case a.sell_way when 'A' then a.pay_amount*a.coin_rate when 'B' then -a.pay_amount*a.coin_rate when 'D' then -a.pay_amount*a.coin_rate else 0 end) end),
                        sum_pay_sj = 
                                sum(
				                    (case when a.pay_way='SAV' and ISNULL(a.memo,'')<>'挂账回款' then 0
				                          when a.pay_way='GZH' then 0
                                          when a.pay_way='CHG' then 0  
                                          when (a.pay_way='CFP' and (a.memo='项目储值消费' OR a.memo='项目储值退货')) then 0
				                          when a.pay_way<>'GZH' and a.memo='挂账回款' then pay_amount
				                        else case sell_way when 'A' then pay_amount 
						                    when 'B' then -pay_amount when 'D' then -pay_amount 
						                    else 0 
						                    end 
					                    end)
				                    )-sum(case a.pay_way when 'LEP' then a.pay_amount else 0 end),--减去零钱包支付的总额
                        sale_SWX  = sum(case 
                             when a.pay_way='SWX' and a.sell_way='A' then isnull(a.pay_amount,0) 
				             when a.pay_way='SWX' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
                        sale_SZF  = sum(case 
                                 when a.pay_way='SZF' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='SZF' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
                        sale_SUP  = sum(case 
                                 when a.pay_way='SUP' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='SUP' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
                       sale_SPay  =
                        sum(case 
                             when a.pay_way='SWX' and a.sell_way='A' then isnull(a.pay_amount,0) 
				             when a.pay_way='SWX' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ) 
                        +
                        sum(case 
                                 when a.pay_way='SZF' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='SZF' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end )
                        +
                        sum(case 
                                 when a.pay_way='SUP' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='SUP' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end )
                FROM t_rm_payflow a 
                left join t_bd_payment_info b on b.pay_way = a.pay_way and b.pay_flag IN ('0','1','6')
                LEFT JOIN t_bd_branch_info br ON br.branch_no = left(a.branch_no,4)
                LEFT JOIN t_sys_operator o ON o.oper_id = a.oper_id
                LEFT JOIN t_bd_branch_area c on br.branch_clsno = c.branch_clsno                         
                {0}
                group by c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4),br.branch_name, a.oper_id,o.oper_name
                ";

            // Every fragment starts with " AND", so each can follow the fixed "WHERE 1=1" prefix
            // added at the end.
            StringBuilder whereSql = new StringBuilder();

            // GIF and DJF rows are removed before aggregation for every caller and every filter.
            whereSql.Append(" AND a.pay_way not in ('GIF','DJF')");
            // ISNULL keeps rows whose memo is null; a bare <> against NULL evaluates to unknown
            // and would drop them.
            whereSql.Append(" AND ISNULL(a.memo,'') <> '积分转储值'");

            //根据日期范围查询
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // The key test here matches the one in GetParams exactly; changing one without the
                // other leaves @beginDate unbound or unused. A whitespace-only value counts as
                // absent because of Trim.
                whereSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                // Inclusive bound; GetParams widens a date-only end to 23:59:59 so that whole day
                // is included.
                whereSql.Append(" AND a.oper_date <= @endDate ");
            }
            //根据门店查询
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // Only the first four characters are compared, the same key the query groups on.
                // GetParams appends '%', so the input acts as a prefix: "01" matches prefixes
                // "0101" and "0102".
                whereSql.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }
            //根据门店类型查询
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                // c reaches the flow rows through the branch join, so a row whose branch has no
                // class gets '' here and never matches a non-empty prefix.
                whereSql.Append(" AND ISNULL(c.branch_clsno,'') LIKE @branch_clsno");
            }
            //根据操作员查询
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<String>().Trim()))
            {
                // Prefix match on the operator, through the '%' that GetParams appends.
                whereSql.Append(" AND a.oper_id LIKE @oper_id");
            }
            // paytype has no SQL parameter; it only switches a fixed memo test. "pay" keeps rows
            // without that memo, "save" keeps only rows with it, and any other value adds no
            // filter.
            if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
            {
                string paytype = conditions["paytype"].ToObject<string>().Trim();
                if (paytype == "pay")
                {
                    whereSql.Append(" AND ISNULL(a.memo,'') <> '储值卡充值'");
                }
                else if (paytype == "save")
                {
                    whereSql.Append(" AND ISNULL(a.memo,'') = '储值卡充值'");
                }
            }
            //如果当前操作员不为1001（eclp管理员），按门店权限追加门店过滤条件
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction. For everyone else the restriction
            // depends on whether the login branch is "0000" and on isAreaLogin, and on each of
            // those paths an empty grantBranch appends "AND 1=2", which keeps the SQL valid but
            // returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, the allowed set is every branch whose
                            // branch_header equals grantBranch, plus grantBranch itself when its
                            // trade_type is '1'.
                            whereSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // A non-header branch sees only rows whose four-character prefix
                            // equals grantBranch.
                            whereSql.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        // For an area login at "0000", grantBranch is used as an IN list, and the
                        // next line removes trade_type '1' branches even when they are granted.
                        whereSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        whereSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        // For a plain "0000" login, grantBranch only decides between this filter
                        // and no rows. The filter keeps prefixes that the subquery does not
                        // return, so a branch listed with branch_header "0000" stays in unless its
                        // trade_type is '1'.
                        whereSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }

                }
            }
            // whereSql always holds at least the two fixed filters, so the WHERE branch is always
            // taken.
            string where = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";

            // The WHERE text lands between the joins and GROUP BY, so filters act on single flow
            // rows before summing. Any literal brace added to mainSql would have to be doubled, or
            // string.Format throws a FormatException.
            string condi = string.Format(mainSql, where);

            return condi;
        }

        /// <summary>
        /// Totals expressions over the report's result columns. Each alias must match a column
        /// alias in GetSqlString, so renaming a column there means renaming it here too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_cash_RMB) AS sale_cash_RMB,SUM(sale_cash_HKD) AS sale_cash_HKD,
                     SUM(sale_cash_USD) AS sale_cash_USD,SUM(sale_bill_RMB) AS sale_bill_RMB,
                     SUM(sale_card_BANK) AS sale_card_BANK,SUM(sale_card_SAV) AS sale_card_SAV,
                     SUM(sale_cash_JiCi) AS sale_cash_JiCi,
                     SUM(sale_card_SAV1) AS sale_card_SAV1,SUM(sale_card_SHP) AS sale_card_SHP,
                     SUM(sale_card_VIP) AS sale_card_VIP,SUM(sale_cash_GZH) AS sale_cash_GZH,
                     SUM(sale_cash_GHK) AS sale_cash_GHK,SUM(other_payway) AS other_payway,
                     SUM(trade_cash_RMB) AS trade_cash_RMB,SUM(sum_pay_RMB) AS sum_pay_RMB,
                     SUM(sale_ZFB) AS sale_ZFB,SUM(sale_WZF) AS sale_WZF,
                     SUM(sum_pay_RMB_CONVERT) AS sum_pay_RMB_CONVERT,SUM(sum_pay_sj) AS sum_pay_sj,
                     SUM(sale_wxf) AS sale_wxf,
                     SUM(sale_CHG) AS sale_CHG,
                     SUM(sale_SPay) AS sale_SPay ";
        }

        /// <summary>
        /// Both names are output aliases; branch_no is the four-character prefix, not the raw
        /// column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,oper_id";
        }

        /// <summary>
        /// Builds the parameters for the placeholders that GetSqlString adds, using identical key
        /// tests. paytype and the grant filters need no parameters. time is only used to cap an end
        /// date that is not in the past.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used if beginDate converts to null; the filter then admits every date
                // from 1900 on.
                var parmBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    parmBeginDate = (DateTime)beginDate;
                }
                parms.Add(new SqlParameter("@beginDate", parmBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback used if endDate converts to null, leaving no practical upper bound.
                var parmEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end at or after the current moment becomes time when time is supplied, so
                    // an end of tomorrow caps at time itself. When time is null, it falls through
                    // to the checks below.
                    if (((DateTime)endDate).CompareTo(DateTime.Now) >= 0 && time != null)
                    {
                        parmEndDate = (DateTime)time;
                    }
                    else
                    {
                        // A nonzero time of day means a time was chosen, so it is kept as is.
                        if (((DateTime)endDate).TimeOfDay.Ticks > 0)
                        {
                            parmEndDate = (DateTime)endDate; //如果时间有明确了，则取用
                        }
                        else
                        {
                            parmEndDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59); //如果没有选择时间天，则结束时间取用当天的最晚时间
                        }
                    }
                }
                parms.Add(new SqlParameter("@endDate", parmEndDate));
            }
            //根据门店查询
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing '%' makes LIKE a prefix match; any '%' or '_' in the input still
                // acts as a wildcard.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //根据门店类型查询
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                // Same prefix rule as branch_no, applied to the branch class code.
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //根据操作员查询
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            return parms;
        }
    }
}
