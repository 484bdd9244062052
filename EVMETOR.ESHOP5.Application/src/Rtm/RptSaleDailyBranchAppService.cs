/*
 * Produces a payment summary with one row per branch area and four-character branch prefix.
 * GetSqlString sums t_rm_payflow amounts into a column per payment way plus overall totals, then
 * splices in a WHERE clause built from the request conditions and the operator's branch rights.
 * GetParams supplies the values for the @beginDate, @endDate, @branch_no, @branch_clsno and
 * @oper_id placeholders, testing the same condition keys so every placeholder the query gets has
 * its value. GetSumSqlString lists SUM expressions over the query's column aliases, and
 * GetDefaultSort names branch_no as the sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Each flow row is joined to t_bd_branch_info on its first four branch characters, to
    /// t_bd_branch_area through branch_clsno, and to t_bd_payment_info only on entries with
    /// pay_flag '0', '1' or '6'. All three are left joins, so unmatched rows still count, with NULL
    /// names, area or flag. Grouping uses the same prefix, so flow branches '00010203' and
    /// '00010999' both report under '0001'.
    /// </summary>
    public class RptSaleDailyBranchAppService : BaseReportAppService<RptSaleDailyBranchDTO>
    {
        /// <summary>
        /// sale_cash_RMB covers RMB and ORD rows: 'A' adds, and a 'B' row adds when its memo equals
        /// the literal in the third WHEN and subtracts otherwise. The fourth WHEN catches 'D' rows
        /// and 'B' rows with a NULL memo, where both memo comparisons are unknown, and subtracts
        /// them; every LEV amount is then added whatever its sell_way. sum_pay_RMB_CONVERT keeps
        /// pay_flag '1' amounts and multiplies the rest by coin_rate, so an 'A' row of 10 at rate 7
        /// adds 70; a NULL pay_flag from a missing join takes the rate path.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Most single-way columns share one rule: 'A' adds pay_amount and 'B' and 'D' subtract
            // it, so a sale of 100 and a 'B' row of 30 give 70. VIP and ZFB ignore 'D', and GZH
            // counts 'A' only. sale_SPay subtracts only 'B', so a 'D' SWX row of 5 lowers sale_SWX
            // yet leaves sale_SPay unchanged. sum_pay_sj zeroes GZH, CHG, the two listed CFP memos
            // and SAV rows whose memo is not exactly the literal that the fifth WHEN then adds
            // whatever the sell_way, and finally subtracts all LEP amounts.
            string sql = @" 
                 SELECT c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4)as branch_no,
                         branch_name = br.branch_name,                         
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
                             when a.pay_way='SWX' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                            else 0 end ),
                        sale_SZF  = sum(case 
                   			when a.pay_way='SZF' and a.sell_way='A' then isnull(a.pay_amount,0)
                            when a.pay_way='SZF' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                            else 0 end ),
                        sale_SUP  = sum(case 
                   			when a.pay_way='SUP' and a.sell_way='A' then isnull(a.pay_amount,0)
                            when a.pay_way='SUP' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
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
                LEFT JOIN t_bd_branch_area c on br.branch_clsno = c.branch_clsno                         
                {0}
                group by c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4),br.branch_name
                ";

            // The two exclusions below are always appended, so every later filter can start with
            // AND.
            StringBuilder sqlWhere = new StringBuilder();
            sqlWhere.Append(" AND a.pay_way not in ('GIF','DJF')");//Gif和订金需要排除
            sqlWhere.Append(" AND ISNULL(a.memo,'') <> '积分转储值'");//积分转储值不统计
            // Each optional filter is added only when its key exists and its trimmed text is
            // non-empty. GetParams tests the same keys the same way, and the two must stay in step
            // so no placeholder reaches the query without its value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compares only the four-character prefix; GetParams appends '%', so '01' matches
                // branches '0101' and '0199'.
                sqlWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing branch area into '', which fails any non-empty prefix, so
                // rows without an area drop out once this filter is set.
                sqlWhere.Append(" AND ISNULL(c.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_id LIKE @oper_id");
            }

            // 'pay' keeps rows whose memo differs from the literal below and 'save' keeps only
            // rows with that memo; any other value adds no filter.
            if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
            {
                string tempType = conditions["paytype"].ToObject<string>().Trim();
                //消费、存款
                if (tempType == "pay")
                {
                    sqlWhere.Append(" AND ISNULL(a.memo,'') <> '储值卡充值'");//消费为备注非储值卡充值
                }
                else if (tempType == "save")
                {
                    sqlWhere.Append(" AND ISNULL(a.memo,'') = '储值卡充值'");//储值卡充值
                }
            }

            // startBranch is spliced into the SQL text as it is rather than passed as a parameter,
            // so each clause below depends on its exact format. Wherever it is empty, the clause
            // AND 1=2 makes the query return no rows. Operator 1001 skips this whole block and
            // gets no rights filter.
            string startBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")//非超级用户
            {
                //正常网点
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(startBranch))//起始网点不为空
                    {
                        //（网点为总店时取他管理的分店或者网点为分店查询自身，）
                        if (IsBranchHeader(currentBranchNo))//总店
                        {
                            // Keeps rows of branches whose branch_header equals startBranch, plus
                            // startBranch itself when its trade_type is '1'.
                            sqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + startBranch + " or (trade_type = '1' and branch_no =" + startBranch + ") )");
                        }
                        else//分店
                        {
                            sqlWhere.Append(" AND left(a.branch_no,4)=" + startBranch);
                        }
                    }
                    else//起始网点为空
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//超级网点并且为区域登陆
                {
                    if (!string.IsNullOrEmpty(startBranch))
                    {
                        // Here startBranch is read as an IN list, so it may hold several codes;
                        // the next clause then drops any of them whose trade_type is '1'.
                        sqlWhere.Append(" AND left(a.branch_no,4) IN(" + startBranch + ")");//指定分店
                        sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");//过滤掉总店
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//超级网点
                {
                    if (!string.IsNullOrEmpty(startBranch))
                    {
                        // Keeps rows whose four-character branch is neither listed under a header
                        // other than '0000' nor marked trade_type '1'.
                        sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
            }
            //处理翻页
            string sqlWherePage = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";

            // Fills the {0} slot. Any other literal brace in the SQL text would be read as a
            // format item, so braces added there must be doubled.
            sql = string.Format(sql, sqlWherePage);

            return sql;
        }

        /// <summary>
        /// Adds one SUM per listed alias. A column added to the main query shows up here only if it
        /// is also added to this list, and each name must match an alias in GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_cash_RMB) AS sale_cash_RMB,SUM(sale_cash_HKD) AS sale_cash_HKD,
                     SUM(sale_cash_USD) AS sale_cash_USD,SUM(sale_bill_RMB) AS sale_bill_RMB,
                     SUM(sale_card_BANK) AS sale_card_BANK,SUM(sale_card_SAV) AS sale_card_SAV,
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
        /// branch_no here is the query's four-character prefix alias.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        #region 参数
        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="conditions">查询条件字典</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds one parameter per optional filter that GetSqlString appends, using identical
            // key checks. time is read only for the end-date cut-off.
            List<SqlParameter> param = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when the conversion yields null; endTime below has a matching late
                // fallback.
                DateTime beginTime = new DateTime(1900, 1, 1);
                if (beginDate != null)
                {
                    beginTime = (DateTime)beginDate;
                }
                param.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1);
                if (endDate != null)
                {
                    // An end date at or after now is replaced by time when time is supplied.
                    // Otherwise a value at exactly midnight is widened to 23:59:59 of that day, so
                    // an end date given as a bare day covers that whole day. Any other time of day
                    // is kept as given.
                    if ((DateTime)endDate >= DateTime.Now && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else if (((DateTime)endDate).TimeOfDay.Ticks <= 0)
                    {
                        endTime = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else
                    {
                        endTime = (DateTime)endDate;
                    }
                }
                param.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns each LIKE into a prefix match. The user text goes in as a
                // value, but any '%' or '_' it contains still acts as a wildcard.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            return param;
        }
        #endregion
    }
}
