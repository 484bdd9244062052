/*
 * Builds the SQL for a daily sales report that totals payment-flow rows per branch class,
 * four-character branch prefix, branch name and calendar day, with one summed column per payment
 * way and several combined totals. GetSqlString fills the query's {0} slot with a WHERE clause
 * built from the request conditions and the operator's branch scope. GetParams supplies the
 * matching named parameters, testing each condition the same way, so a placeholder appears in the
 * SQL exactly when its parameter is added. GetSumSqlString gives the column totals and
 * GetDefaultSort the row order, both keyed on aliases the query produces.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 报表：销售日报
    /// </summary>
    public class RptSaleDailyDateAppService : BaseReportAppService<RptSaleDailyDateDTO>
    {

        /// <summary>
        /// In the query, each per-way column sums pay_amount with sell_way A counted positive and B
        /// or D negative, but VIP, ZFB, SWX, SZF and SUP negate only B, so their D rows add
        /// nothing. For RMB/ORD, a B row whose memo equals the tested text stays positive, while a
        /// B row with a null memo fails both memo tests and falls to the later B-or-D branch, so it
        /// is negated. LEV amounts join sale_cash_RMB whatever the sell_way. sum_pay_RMB_CONVERT
        /// multiplies by coin_rate unless b.pay_flag is '1', and an unmatched join leaves pay_flag
        /// null: a 100 A row at rate 0.9 gives 90.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            #region 构造查询条件
            //多门 汇总值
            string saleDaily = @" 
                 SELECT  c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4)as branch_no,
                         branch_name = br.branch_name,
                         convert(varchar(10),a.oper_date,120) as oper_date,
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
                LEFT JOIN t_bd_branch_area c on br.branch_clsno = c.branch_clsno                                         
                {0}
                group by c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4),br.branch_name, convert(varchar(10),a.oper_date,120)
                ";

            // sum_pay_sj tries its CASE branches in order. SAV rows add 0 unless their memo equals
            // the exact text of the later memo branch, which then adds pay_amount unsigned
            // whatever the sell_way. GZH and CHG rows, and CFP rows with either listed memo, add
            // 0. Remaining rows are signed by sell_way, and LEP amounts are subtracted afterwards.
            // sale_SPay adds the same three CASE sums as sale_SWX, sale_SZF and sale_SUP, so it
            // equals their total.
            StringBuilder strWhere = new StringBuilder();

            // 挡掉挂账转储值和积分转储值
            strWhere.Append(" AND a.pay_way not in ('GIF','DJF')");
            // ISNULL keeps rows with a null memo in the result; a bare <> against NULL would be
            // unknown and drop them.
            strWhere.Append(" AND ISNULL(a.memo,'') <> '积分转储值'");

            // Each optional filter is added only when the key exists and its trimmed value is
            // non-blank; GetParams applies the identical test, which keeps every @ name used here
            // backed by a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compares only the first four characters of the branch number, and GetParams
                // appends %, so a value of 01 matches every prefix starting with 01.
                strWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Rows whose branch has no area class become an empty string here, so any pattern
                // that needs at least one character excludes them.
                strWhere.Append(" AND ISNULL(c.branch_clsno,'') LIKE @branch_clsno");
            }
            // Prefix match on the operator id, since GetParams appends % to the value.
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_id LIKE @oper_id");
            }

            // Only pay and save change the filter: pay drops rows carrying the tested memo, save
            // keeps only those rows, and any other value adds no clause.
            if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
            {
                string memo = conditions["paytype"].ToObject<string>().Trim();
                if (memo == "pay")
                {
                    strWhere.Append(" AND ISNULL(a.memo,'') <> '储值卡充值'");
                }
                else if (memo == "save")
                {
                    strWhere.Append(" AND ISNULL(a.memo,'') = '储值卡充值'");
                }
            }

            #endregion
            // grantBranch is computed for every operator but is only consulted inside the block
            // below.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips this whole block, so its query carries only the condition
            // filters and the two fixed exclusions.
            if (currentOperId != "1001")
            {
                //非管理员 

                // *通过当前登录的门店编号获取授权门店
                if (!"0000".Equals(currentBranchNo))
                {
                    // 授权门店
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a header branch the scope is every branch whose branch_header equals
                        // grantBranch, plus a trade_type 1 branch numbered grantBranch; otherwise
                        // it is only the exact prefix grantBranch. grantBranch is concatenated as
                        // SQL text, so it has to arrive already formatted as a SQL value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            strWhere.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // An empty grant adds an always-false test, so the report returns no rows
                        // rather than all branches.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // 授权门店
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For an area login at 0000, grantBranch becomes the contents of an IN
                        // list, so it must be a comma-separated SQL list; trade_type 1 branches
                        // are then removed even if granted.
                        strWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    // 授权门店
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a plain 0000 login, grantBranch serves only as a non-empty check;
                        // the scope becomes branches whose header is 0000 and whose trade_type is
                        // not 1.
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }

                }
            }
            // The two exclusions are always appended, so strWhere is never empty here and the
            // result is WHERE 1=1 followed by the AND clauses.
            string whereStr = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            // The WHERE text lands before GROUP BY, so every filter, including the one on the
            // left-joined area class, applies to individual flow rows before they are summed.
            string rtnSaleDaily = string.Format(saleDaily, whereStr);

            return rtnSaleDaily;
        }

        /// <summary>
        /// Sum expressions over the daily query's output columns, reusing the same aliases;
        /// give_cash_RMB, crd_chg_RMB, sale_SWX, sale_SZF and sale_SUP are not in this list.
        /// </summary>
        protected override String GetSumSqlString()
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
        /// Sorts on the query's branch_no alias, which holds the four-character branch prefix.
        /// </summary>
        protected override String GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds parameters for the placeholders GetSqlString adds, under the same key-present and
        /// non-blank test; the branch scope and paytype need none because their values are written
        /// into the SQL text.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to no date, an early fixed date is used so the lower bound
                // stays effectively open.
                DateTime queryDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    queryDate = date.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", queryDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // The end bound falls back to a far-future fixed date in the same way.
                DateTime queryDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {

                    // This compares against the current instant: an end at or after now is
                    // replaced by time when the caller passes one, while a date-only value for
                    // today lies before now and so takes the end-of-day branch.
                    if (DateTime.Compare(date.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        queryDate = time.Value;
                    }
                    else if (date.Value.TimeOfDay.Ticks > 0)
                    {
                        queryDate = date.Value;
                    }
                    else
                    {
                        // A midnight value is pushed to 23:59:59 of the same day, so the <= filter
                        // covers that whole day; a date at 00:00:00 becomes 23:59:59.
                        queryDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", queryDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % suffix turns the LIKE into a prefix match: 01 becomes 01%.
                parameters.Add(new SqlParameter("@branch_no", string.Format("{0}%", conditions["branch_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", string.Format("{0}%", conditions["branch_clsno"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", string.Format("{0}%", conditions["oper_id"].ToObject<string>().Trim())));
            }

            return parameters;
        }

    }
}
