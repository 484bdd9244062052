/*
 * Ranks card holders by net card sales. For each one it shows the share of all card sales and the
 * running share down the ranking, for the shared report base class to run. GetParams supplies
 * date, branch, salesperson, class and brand parameters. GetSqlString builds the query and joins
 * item info only when a class or brand filter needs it. Both methods test the same keys, so their
 * conditions must stay in step. GetSumSqlString totals the ranked rows, and by default the highest
 * card sales come first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleProportionRankingAppService : BaseReportAppService<RptVipSaleProportionRankingDTO>
    {
        /// <summary>
        /// Open dates fall back to the wide defaults. An end date of today or later uses time when
        /// it is supplied, and any other end date runs to 23:59:59 of that day.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> p = new List<SqlParameter>();
            DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime to = new DateTime(9999, 1, 1, 0, 0, 0); ;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                DateTime? tmpFrom = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpFrom.HasValue)
                {
                    from = tmpFrom.Value;
                }
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? tmpTo = conditions["endDate"].ToObject<DateTime?>();
                if (tmpTo.HasValue)
                {
                    if (DateTime.Compare(tmpTo.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        to = tmpTo.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            p.Add(new SqlParameter("@from", from));
            p.Add(new SqlParameter("@to", to));
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                p.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                p.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            // clsNo and brandNo become prefix patterns like the other filters. GetSqlString adds
            // their clauses only under the same tests, so each parameter is used whenever it is
            // added.
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>()))
            {
                p.Add(new SqlParameter("@item_clsno", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
            {
                p.Add(new SqlParameter("@item_brand", conditions["brandNo"].ToObject<string>().Trim() + "%"));
            }
            return p;
        }

        /// <summary>
        /// {0} is the row limit, {1} the optional item join and {2} the filter clauses. {1} and {2}
        /// go into all three sales subqueries, including the correlated one, so every figure covers
        /// the same sales.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // b holds net sales per card, and c is cross joined onto every row and holds net sales
            // of all cards. So vip_percent is a card's share of card sales, not of all sales.
            // Cards with no t_rm_vip_info row drop out at the inner join but still count in c.
            // tot_vip_percent adds up the cards that rank at or above this one, using the outer
            // order's tie rule (equal sales and a card_id no greater). Cards of 500, 300 and 200
            // give shares 0.5, 0.3, 0.2 and running shares 0.5, 0.8, 1.0.
            string sqlConditions = @"select top {0}
	                            b.card_id,
	                            v.card_no,
	                            dbo.fn_getName_Tel_Show('0',v.vip_name) as vip_name,
	                            b.vip_salemoney,
	                            c.sale_money,
	                            case when c.sale_money=0 then 0 else round(b.vip_salemoney/c.sale_money,4) end as vip_percent,
								case when c.sale_money=0 then 0 else round((
									select sum(a.vip_salemoney) from (
										select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as vip_salemoney
										FROM	t_rm_saleflow with(nolock) {1}
										where	oper_date between @from and @to and 
										card_id <> '' {2}
										group by card_id
										having sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) > b.vip_salemoney 
											or (sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) = b.vip_salemoney and card_id <= b.card_id)
									) a
								)/c.sale_money,4) end as tot_vip_percent
                            from (
	                            select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as vip_salemoney, card_id
	                            FROM	t_rm_saleflow with(nolock) {1}
	                            where	oper_date between @from and @to and card_id <> '' {2}
	                            group by card_id
                            ) b
                            inner join t_rm_vip_info v with(nolock) on b.card_id=v.card_id
                            cross join (
	                            select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money
	                            FROM	t_rm_saleflow with(nolock) {1}
	                            where	oper_date between @from and @to and card_id <> '' {2}
                            ) c
                            order by b.vip_salemoney desc, b.card_id";
            StringBuilder wherebuilder = new StringBuilder();
            StringBuilder fromSqlBuilde = new StringBuilder();
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                wherebuilder.Append(" and branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                wherebuilder.Append(" and sale_man like @sale_id ");
            }
            // The item join is added only when a class or brand clause needs item columns, so runs
            // without those filters read the flow table alone.
            if ((conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>())) || (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>())))
            {
                fromSqlBuilde.Append("left join t_bd_item_info with(nolock) on t_rm_saleflow.item_no = t_bd_item_info.item_no");
                if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>()))
                {
                    wherebuilder.Append(" and t_bd_item_info.item_clsno like @item_clsno ");
                }
                if (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
                {
                    wherebuilder.Append(" and t_bd_item_info.item_brand like @item_brand ");
                }
            }
            // The limit is read from the top key as an int. Without that key the text reads top 0,
            // which SQL Server answers with no rows.
            return string.Format(sqlConditions, conditions.ContainsKey("top") ? conditions["top"].ToObject<int>() : 0, fromSqlBuilde.ToString(), wherebuilder.ToString());
        }
        /// <summary>
        /// Every row carries the same c.sale_money, so max counts it once where sum would count it
        /// on every row: three rows of 1000 give 1000, not 3000. The totals ratio is then the
        /// listed cards' combined share of all card sales.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"sum(vip_salemoney) as vip_salemoney,
                    case when isnull(max(sale_money),0)=0 then 0.0 else isnull(sum(vip_salemoney),0)/isnull(max(sale_money),0) end as vip_percent";
        }
        protected override string GetDefaultSort()
        {
            // Matches the query's own order, with the highest card sales first.
            return "vip_salemoney desc";
        }
    }

    public class RptVipSaleProportionRankingDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? vip_salemoney { get; set; }
        public decimal? vip_percent { get; set; }
        public decimal? tot_vip_percent { get; set; }
    }
}
