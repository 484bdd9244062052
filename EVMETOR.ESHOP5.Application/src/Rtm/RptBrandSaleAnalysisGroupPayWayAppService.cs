/*
 * Shares each payment on a sales ticket out among the ticket's sale lines, and totals the shares
 * per store, counter and payment method. A line's share is its money divided by the ticket's sale
 * amount, times the payment amount. GetSqlString and GetParams test the same condition keys with
 * the same non-empty check, so each placeholder in the query text comes with its parameter. The
 * DTO holds one grouped row, and GetSumSqlString gives the totals expression for its amount
 * column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per store, counter and payment method, with the amount assigned to it.
    /// </summary>
    public class RptBrandSaleAnalysisGroupPayWayDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        /// <summary>
        /// Comes from a left join on the store table, so it is null when the sale's store code has
        /// no match there.
        /// </summary>
        public string branch_name { get; set; }

        public string counter_id { get; set; }

        /// <summary>
        /// Null when the counter code on the sale line has no row in the counter table.
        /// </summary>
        public string counter_name { get; set; }

        public string pay_way { get; set; }

        /// <summary>
        /// Taken only from payment info rows with pay_flag '0', so it is null when the method has
        /// no such row.
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// Sum of the per-line shares after each share is rounded to two decimals, so it can differ
        /// by cents from rounding the total once.
        /// </summary>
        public decimal? assign_amount { get; set; }

    }

    /// <summary>
    /// 按门店、柜组、付款方式汇总：每行销售按其占小票金额的比例分得付款金额（同 RptSupcustPayWay）
    /// </summary>
    public class RptBrandSaleAnalysisGroupPayWayAppService : BaseReportAppService<RptBrandSaleAnalysisGroupPayWayDTO>
    {

        /// <summary>
        /// The alias must match the outer column name assign_amount in GetSqlString's query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(assign_amount) AS assign_amount";
        }

        /// <summary>
        /// Each parameter is added only for a non-empty condition, so the query text must use a
        /// placeholder only when that same condition is present.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            var sqlParams = new List<SqlParameter>();

            // Uses the same key and non-empty test as the matching block in GetSqlString, so
            // @beginDate is defined exactly when the query refers to it.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // An unreadable start date becomes 1900-01-01; an unreadable end date becomes
                // 9999-01-01.
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue == true)
                {
                    bDate = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue == true)
                {
                    // For an end date of today or later, the passed time is used; otherwise the
                    // range runs to 23:59:59 of the end day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // Here oper_date is compared as a full datetime, not only by its date, so
                        // this cutoff time leaves out later sales on that day.
                        eDate = time.Value;
                    }
                    else
                    {
                        eDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", eDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The store code gets a trailing %, so it matches as a prefix; counter, payment
                // method, item and flow number are matched exactly, with no %.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("counter_id") && !string.IsNullOrEmpty(conditions["counter_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@counter_id", conditions["counter_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }

        /// <summary>
        /// branch_no is a column of the outer grouped select, so it can be used to order the
        /// results.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds a query that works out one share per sale line and payment row in a subquery,
        /// then groups those shares outside it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Example: a ticket of 100 paid 60 cash and 40 card, with a line of 40, gives shares
            // of 24.00 cash and 16.00 card. For a return ('B') the line, ticket amount and payment
            // are all negated, so the share is -24.00. A payment row with sell_way 'D' keeps the
            // sale amount but negates the payment. A gift payment row ('C') or a zero ticket
            // amount gives 0, so no division by zero happens. The inner join repeats each line
            // once per payment row and drops lines with no payment row.
            string sqlTemplate = @"select aa.branch_no,aa.branch_name,aa.counter_id,aa.counter_name,aa.pay_way,aa.pay_name,SUM(aa.assign_amount) as assign_amount from (
		select
         j.branch_no,j.branch_name,a.counter_id,o.counter_name,b.pay_way,i.pay_name,
         convert(numeric(12,2),(case when b.sell_way='C' or b.sale_amount=0 then 0 else ((case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money when 'C' then a.sale_money else a.sale_money end)  
		 /(case b.sell_way when 'A' then b.sale_amount when 'B' then -b.sale_amount when 'C' then 0 else b.sale_amount end )
		 *(case b.sell_way when 'A' then b.pay_amount when 'B' then -b.pay_amount when 'C' then 0  when 'D' then -b.pay_amount else b.pay_amount end)) end)) as assign_amount         
         from t_rm_saleflow a with(nolock) inner join t_rm_payflow b with(nolock) on a.flow_no=b.flow_no and a.branch_no=b.branch_no
                              inner join t_bd_item_info c with(nolock) on a.item_no=c.item_no 
                              left join t_rm_counter o with(nolock) on a.counter_id=o.counter_id
                              left join t_bd_payment_info i with(nolock) on b.pay_way=i.pay_way and i.pay_flag='0'
							  left join t_bd_branch_info j with(nolock) on a.branch_no=j.branch_no
         {0}
		 ) aa
		 group by aa.branch_no,aa.branch_name,aa.counter_id,aa.counter_name,aa.pay_way,aa.pay_name";
            // Every condition starts with " AND", so it needs the "WHERE 1=1" that is added below.
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin date arrives as midnight, so the whole first day is included.
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match, because GetParams adds a trailing % to the store code.
                sb.Append(" AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("counter_id") && !string.IsNullOrEmpty(conditions["counter_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.counter_id = @counter_id ");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.pay_way = @pay_way ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no = @item_no ");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.flow_no = @flow_no ");
            }
            //权限
            sb.Append(GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            // The rights filters come after the user filters. The class and brand filters get the
            // item table alias c, so they act on the item's class and brand columns.
            sb.Append(GrantByClass("c", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            sb.Append(GrantByBrand("c", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            // The WHERE text goes inside the subquery, so the filters drop detail rows before they
            // are grouped. With no conditions at all, no WHERE clause is written.
            return string.Format(sqlTemplate, sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb) : "");
        }
    }
}
