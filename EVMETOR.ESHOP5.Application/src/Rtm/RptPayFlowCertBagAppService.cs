/*
 * Builds a report of payment-flow lines restricted to flows that have a business_type '0' record
 * in t_vip_certbags_flow. GetSqlString turns the report conditions into AND clauses placed into
 * the query's {0} slot and then appends the branch grant text. GetParams reads the same condition
 * keys with the same non-blank test and binds one named parameter per clause. The two methods
 * share no state, only the placeholder names, so a clause added without its parameter makes SQL
 * Server reject the query for an undeclared variable. GetSumSqlString and GetDefaultSort supply
 * the total expression and the sort column, and RptPayFlowCertBagDTO is the row type given to the
 * base report.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Lists payment flow rows whose flow number appears in t_vip_certbags_flow with business_type
    /// '0', with optional filters from the report conditions and branch restriction from
    /// GrantByBranch.
    /// </summary>
    public class RptPayFlowCertBagAppService : BaseReportAppService<RptPayFlowCertBagDTO>
    {
        /// <summary>
        /// Each filter clause is added only when its key exists and its trimmed value is non-empty;
        /// GetParams applies exactly the same test, so every placeholder added here has a matching
        /// parameter there. Change the two methods together.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every row is one t_rm_payflow line; the LEFT JOINs only add names, so a flow with no
            // matching branch, operator, member or payment record still appears with those columns
            // null. card_no falls back to card_id when it is null, and memoCard picks its label
            // from the flow_no length: 19 characters gives one label, any other length the other.
            // pay_amount is multiplied by coin_rate after the sign is set, e.g. sell_way 'D',
            // pay_amount 10 and coin_rate 2 give -20. The EXISTS test only checks for a matching
            // row, so several certbag rows for one flow never duplicate it.
            const string sql = @"SELECT t_rm_payflow.com_no,
	                     t_rm_payflow.flow_id,   
                         t_rm_payflow.flow_no,   
                         t_rm_payflow.branch_no,   
                         t_bd_branch_info.branch_name,
                         t_rm_payflow.pay_way,  
						 t_bd_payment_info.pay_name as pay_name,
						 t_rm_payflow.coin_no,   
                         t_rm_payflow.coin_rate,   
						 ( case t_rm_payflow.sell_way  when 'B' then (case t_rm_payflow.pay_way  when 'GIF' then 0 else -t_rm_payflow.pay_amount  end ) 
                                                       when 'C' then 0  
                                                       when 'D' then  -t_rm_payflow.pay_amount else  t_rm_payflow.pay_amount end ) * t_rm_payflow.coin_rate  as  pay_amount, 
                         ( case t_rm_payflow.sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) as sell_way, 
					     t_rm_payflow.sale_amount,
                         t_rm_payflow.pay_card,   
                         isnull(t_rm_payflow.card_no, t_rm_payflow.card_id) as card_no,   
                         t_rm_payflow.card_id,   
                         dbo.fn_getName_Tel_Show('0',t_rm_vip_info.vip_name) as vip_name,
                         t_rm_payflow.oper_date,   
                         t_rm_payflow.oper_id,  
                         t_sys_operator.oper_name as oper_name,  
                         ( case len(t_rm_payflow.flow_no) when 19 then '前台充值' else '后台充值' end ) as memoCard,
                         t_rm_payflow.memo,
                         t_bd_branch_info.branch_clsno,
                         t_bd_branch_area.branch_clsname as branch_clsname,
                         t_rm_payflow.voucher_no
                    FROM t_rm_payflow with(nolock)
                    left join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = t_rm_payflow.branch_no
                    LEFT JOIN t_sys_operator with(nolock) ON t_rm_payflow.oper_id = t_sys_operator.oper_id
                    LEFT JOIN t_rm_vip_info with(nolock) ON t_rm_vip_info.card_id = t_rm_payflow.card_id
                    LEFT JOIN t_bd_payment_info with(nolock) ON t_bd_payment_info.pay_way = t_rm_payflow.pay_way AND t_bd_payment_info.pay_flag='0'
                    LEFT JOIN t_bd_branch_area with(nolock) ON t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno
                    WHERE exists (select 8 from t_vip_certbags_flow where t_rm_payflow.flow_no=t_vip_certbags_flow.flow_no and business_type='0') 
                    {0}";

            // The conditions are placed into {0} after the EXISTS clause, so each must begin with
            // " AND".
            StringBuilder sbCondition = new StringBuilder();

            // The lower bound is inclusive; any time part comes from the value GetParams binds.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The upper bound is also inclusive, which is why GetParams moves a midnight
                // endDate to the end of that day.
                sbCondition.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }

            // The condition key is branch_no2 but the placeholder is @branch_no; GetParams uses
            // the same key-to-name pairing.
            if (conditions.ContainsKey("branch_no2") && !string.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.sale_man LIKE @sale_man");
            }

            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // One @vip_no parameter feeds both comparisons, so a prefix matching either the
                // card number or the card id selects the row; a row where both are null never
                // matches.
                sbCondition.Append(" AND (t_rm_payflow.card_no LIKE @vip_no OR t_rm_payflow.card_id LIKE @vip_no)");
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.flow_no LIKE @flow_no");
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // This compares the raw code stored in t_rm_payflow, such as 'B', not the text
                // label that the query outputs under the same sell_way alias.
                sbCondition.Append(" AND t_rm_payflow.sell_way = @sell_way");
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.pay_way = @pay_way");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This filters on the joined t_bd_branch_info, so once it is set, payment rows
                // whose branch has no t_bd_branch_info row have a null branch_clsno and drop out.
                sbCondition.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The till number is read from flow_no as characters 5 to 8, e.g. flow_no
                // "12340007..." gives "0007"; the parameter gets a trailing "%", so a prefix of
                // the till number matches.
                sbCondition.Append(" AND RIGHT(LEFT(t_rm_payflow.flow_no,8),4) LIKE @pos_no");
            }

            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_rm_payflow.pay_card LIKE @pay_card");
            }

            // Branch access rights are appended after the user filters so they apply whatever
            // filters are chosen.
            var grantCondition = GrantByBranch("t_rm_payflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The grant text is inserted as-is after the user filters, so for valid SQL it has to
            // be empty or begin with AND.
            sbCondition.Append(grantCondition);

            // With no filters and empty grant text this gives an empty string, and only the EXISTS
            // test remains in the WHERE clause.
            var strCondition = sbCondition.Length > 0 ? sbCondition.ToString() : "";

            // Only {0} is substituted; the query text has no other braces, so a literal brace
            // added to it later must be doubled or Format will throw.
            var strSql = string.Format(sql, strCondition);

            return strSql;
        }

        /// <summary>
        /// Totals only pay_amount, which the query has already signed and converted by coin_rate:
        /// refunds (B) and change (D) count negative, gifts (C) and GIF refunds count zero.
        /// </summary>
        protected override string GetSumSqlString()
        {
            const string sql = @"SUM(pay_amount) AS pay_amount";

            return sql;
        }

        protected override string GetDefaultSort()
        {
            // Sorting by flow_no keeps the payment lines of one flow next to each other.
            return "flow_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // SqlParameter objects are matched to placeholders by name, so the order they are
            // added in does not matter.
            List<SqlParameter> parms = new List<SqlParameter>();

            // The fallback to 1900-01-01 is only used when the value is non-empty but converts to
            // null; an absent or blank date adds neither the clause nor the parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime stime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    stime = (DateTime)beginDate;
                }
                // The parameter is added whenever the clause is, even with the fallback value, so
                // @beginDate is never left unbound.
                parms.Add(new SqlParameter("@beginDate", stime));
            }

            // endDate is compared with <=, so a date-only value at midnight is moved to the last
            // moment of that day to include all payments made on it.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A non-blank endDate that converts to null falls back to a year-9999 value, which
                // in effect removes the upper bound; this fallback skips the midnight adjustment
                // below.
                DateTime etime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    etime = (DateTime)endDate;
                    if (etime.TimeOfDay == TimeSpan.Zero)
                    {
                        // Example: a value at 00:00 becomes 23:59:59.997 of the same day; if
                        // oper_date is a SQL Server datetime, .997 is its last value before
                        // midnight, while .999 would round up to the next day.
                        etime = etime.Date.AddDays(1).AddMilliseconds(-3);
                    }
                }
                parms.Add(new SqlParameter("@endDate", etime));
            }

            if (conditions.ContainsKey("branch_no2") && !string.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                // Every LIKE filter gets a trailing "%" and so matches by prefix; sell_way and
                // pay_way are compared with = and are passed without one.
                var branch_no = conditions["branch_no2"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@branch_no", branch_no));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                var oper_id = conditions["oper_id"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@oper_id", oper_id));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                var sale_man = conditions["sale_man"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@sale_man", sale_man));
            }

            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                var vip_no = conditions["vip_no"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@vip_no", vip_no));
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                var flow_no = conditions["flow_no"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@flow_no", flow_no));
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                var sell_way = conditions["sell_way"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@sell_way", sell_way));
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                var pay_way = conditions["pay_way"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@pay_way", pay_way));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                var branch_clsno = conditions["branch_clsno"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@branch_clsno", branch_clsno));
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Example: pos_no '00' becomes '00%' and matches till numbers '0007' and '0012'
                // but not '1007'.
                var pos_no = conditions["pos_no"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@pos_no", pos_no));
            }

            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                var pay_card = conditions["pay_card"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@pay_card", pay_card));
            }

            return parms;
        }

    }
    /// <summary>
    /// Fields returned to the grid; sell_way, memoCard, pay_way and voucher_no are selected by the
    /// query but have no property here.
    /// </summary>
    public class RptPayFlowCertBagDTO : BaseReportDTO
    {
        public string branch_no { set; get; }
        public string branch_name { get; set; }
        public string flow_no { set; get; }
        public string memo { set; get; }
        /// <summary>
        /// Serialized through EvmetorDateTimeConverter instead of Json.NET's default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { set; get; }
        public decimal? sale_amount { get; set; }
        /// <summary>
        /// Holds the query's computed pay_amount, already signed by sell_way and multiplied by
        /// coin_rate, not the stored column value.
        /// </summary>
        public decimal? pay_amount { set; get; }
        public string pay_name { set; get; }
        public decimal? coin_rate { set; get; }
        public string card_id { get; set; }
        /// <summary>
        /// Filled from ISNULL(card_no, card_id), so it holds the card id when the flow has no card
        /// number.
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// Holds the output of dbo.fn_getName_Tel_Show applied to the member name, not the raw
        /// vip_name column.
        /// </summary>
        public string vip_name { set; get; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string branch_clsno { get; set; }
        /// <summary>
        /// Null when the branch has no t_bd_branch_area row, because that join is a LEFT JOIN.
        /// </summary>
        public string branch_clsname { get; set; }
    }
}
