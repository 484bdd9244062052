/*
 * Produces the historical payment-flow detail report. GetSqlString returns a SELECT over archived
 * sale and payment rows, with a WHERE clause built from whichever filters are present. GetParams
 * returns the SqlParameter values those filters use, so both methods must test the same condition
 * keys in the same way. Inside the SQL, amounts are signed and multiplied by coin_rate, sell-way
 * codes become Chinese labels, and names for branch, payment way, operator, salesperson and member
 * are joined in. GetSumSqlString and GetDefaultSort give the totals fragment and the default order
 * column, and the rows take the shape of RptPayFlowTradeHisDTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using EVMETOR.ESHOP5.Domain.Rtm;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptPayFlowTradeHisAppService : BaseReportAppService<RptPayFlowTradeHisDTO>
    {
        /// <summary>
        /// Payment rows are inner-joined to sale rows on flow_no, branch_no and oper_id, so a
        /// payment with no matching sale row is dropped. No sale columns are selected, so DISTINCT
        /// collapses the repeats that appear when one flow has several sale lines. The filter text
        /// is formatted into the {0} slot at the very end of query_sql.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // pay_amount is negated for sell way B (pay way GIF shows 0 instead), is 0 for C, is
            // negated for D, is kept positive otherwise, and is then multiplied by coin_rate. For
            // example, B with 50 at rate 1 gives -50, and D with 10 at rate 2 gives -20. A memo
            // whose first five characters are 储值卡付款 is cut to just that text, because SUBSTRING
            // from 0 with length 6 yields five characters. A voucher_no of 20 or more characters
            // is blanked.
            string query_sql = @"SELECT distinct payflow.com_no,
                             payflow.flow_id,   
                             payflow.flow_no,   
                             payflow.branch_no,   
                             branch.branch_name,
                             payflow.pay_way,  
		                     isnull(p.pay_name,payflow.pay_way) as pay_name,
		                     payflow.coin_no,   
                             payflow.coin_rate,   
		                     ( case payflow.sell_way  when 'B' then (case payflow.pay_way  when 'GIF' then 0 else -payflow.pay_amount  end ) 
                                                           when 'C' then 0  
                                                           when 'D' then  -payflow.pay_amount else  payflow.pay_amount end ) * payflow.coin_rate  as  pay_amount, 
                             ( case payflow.sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) as sell_way, 
	                         ( case payflow.sell_way  when 'B' then  -payflow.sale_amount  else  payflow.sale_amount end ) as sale_amount,
                             payflow.pay_card, 
                             (case payflow.pay_way when 'SHP' then co.code_name else '' end) as pay_card_name,
                             payflow.card_no,   
                             payflow.card_id as card_id,   
                             isnull(pv.vip_name,'') as vip_name,
                             payflow.oper_date,   
                             payflow.oper_id,  
                             dbo.fn_get_oper_name(payflow.oper_id) as oper_name, 
                             payflow.sale_man,   
                             isnull(sm.sale_name,'默认营业员') as sale_name, 
                             case when substring(payflow.memo,0,6)='储值卡付款' then '储值卡付款' else payflow.memo end  as memo,
                             case when len(isnull(payflow.voucher_no,''))>=20 then '' else payflow.voucher_no end as voucher_no
                        FROM t_rm_saleflow_his as sale 
		                     INNER JOIN t_rm_payflow_his as payflow ON sale.flow_no=payflow.flow_no AND sale.branch_no=payflow.branch_no AND sale.oper_id=payflow.oper_id
		                     left join t_bd_branch_info_his as branch on branch.branch_no = payflow.branch_no
                             left join t_rm_gift_certificate ce on ce.giftcert_no=payflow.pay_card
                             left join t_bd_base_code co on (ce.gift_type=co.code_id and co.type_no='GC') 
                             left join t_bd_payment_info p on (p.pay_way = payflow.pay_way and p.pay_flag ='0')
                             left join t_rm_vip_info pv on (pv.card_id=payflow.card_id)
                             left JOIN t_rm_saleman sm ON sm.sale_id=payflow.sale_man
                         {0}";
            // Each filter appends " AND ..." only when its key exists and its trimmed string is
            // non-empty. GetParams applies the same test to each of these keys, so every
            // placeholder written here gets its value.
            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive. GetParams stretches a date-only end to 23:59:59
                // so that the last day is kept whole.
                sbWhere.Append(" AND payflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND payflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams ends these values with '%', which makes the branch, operator,
                // salesperson, member and flow filters prefix matches; for example, branch '01'
                // matches '0101' and '0102'.
                sbWhere.Append(" AND payflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND payflow.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND payflow.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // The single @vip_no value is tested against both card_no and card_id, so either
                // one finds the row.
                sbWhere.Append(" AND (payflow.card_no LIKE @vip_no OR payflow.card_id LIKE @vip_no)");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND payflow.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Sell way and pay way are compared exactly against the raw codes, not against the
                // labels the SELECT returns.
                sbWhere.Append(" AND payflow.sell_way = @sell_way");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND payflow.pay_way = @pay_way");
            }
            //专柜机号
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Characters five to eight of flow_no are compared. For a flow_no starting
                // '00011234', that slice is '1234', so pos_no '12' matches through the trailing
                // '%'.
                sbWhere.Append(" AND RIGHT(LEFT(payflow.flow_no,8),4) LIKE @pos_no");
            }
            // The "1=1" lets every fragment begin with AND. With no filters, {0} is empty and the
            // query reads the whole history.
            string whereStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            var sqlStr = string.Format(query_sql, whereStr);
            return sqlStr;
        }

        /// <summary>
        /// Totals add up the pay_amount alias, which is already signed and rate-converted, so
        /// returns and change lower the sum.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(pay_amount) AS pay_amount";
        }

        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        /// <summary>
        /// Builds the parameter list from the same conditions GetSqlString reads. The time argument
        /// is used only as the upper bound when the requested end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the year-1900 floor set below is used instead.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begin_date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    begin_date = (DateTime)(beginDate);
                }
                paras.Add(new SqlParameter("@beginDate", begin_date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the end converts to null, the year-9999 bound is used, which leaves the range
                // open above.
                var endDateStr = new DateTime(9999,1,1,0,0,0);                
                if (endDate != null)
                {
                    // When the end is today or later and a time was passed, that time becomes the
                    // bound. Otherwise an end that has a time of day is kept as it is, and a bare
                    // date at midnight is moved to 23:59:59 of the same day, so payments made
                    // during that day still pass the <= test.
                    if (DateTime.Compare(((DateTime)endDate),DateTime.Now.Date)>=0 && time!=null)
                    {
                        endDateStr = (DateTime)(time);
                    }
                    else
                    {
                        if (((DateTime)endDate).TimeOfDay.Ticks>0)
                        {
                            endDateStr = (DateTime)(endDate);
                        }
                        else
                        {
                            endDateStr = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                        }                        
                    }
                }
                paras.Add(new SqlParameter("@endDate", endDateStr));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // '%' is appended only for the LIKE filters. sell_way and pay_way below are passed
                // without it because they use =.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // pos_no gets a trailing '%' so it matches the four-character flow_no slice by
                // prefix.
                paras.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
                        
            return paras;
        }
    }

    /// <summary>
    /// Row shape of the report; property names match the query's column aliases. sell_way holds the
    /// Chinese label rather than the code, pay_amount holds the signed and converted amount, and
    /// sale_amount is negated for sell way B.
    /// </summary>
    public class RptPayFlowTradeHisDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        /// <summary>
        /// oper_date is serialized through the EvmetorDateTimeConverter named in the attribute
        /// instead of Json.NET's default date handling.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public decimal? sale_amount { get; set; }
        public string sell_way { get; set; }
        public decimal? pay_amount { get; set; }
        public string pay_name { get; set; }
        public decimal? coin_rate { get; set; }
        public string pay_card { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public string voucher_no { get; set; }
        public string memo { get; set; }
    }

}
