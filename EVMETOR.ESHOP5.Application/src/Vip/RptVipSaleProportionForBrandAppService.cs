/*
 * Builds a report of net sales and card sales for each branch and item brand, for the shared
 * report base class to run. GetParams turns the request's conditions into SQL parameters, and
 * GetSqlString builds the query that uses them. Both methods test the same keys, so a new filter
 * needs a matching parameter and clause. Sales flow rows reach a brand through their item, and
 * reach a branch through the first four characters of their branch code. GetSumSqlString gives a
 * totals fragment over the query's columns.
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
    public class RptVipSaleProportionForBrandAppService : BaseReportAppService<RptVipSaleProportionForBrandDTO>
    {
        /// <summary>
        /// Leaving out both dates keeps the year-1900 and year-9999 bounds, so every flow row
        /// passes the date test.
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
                    // When the end date is today or later and time is supplied, time becomes the
                    // upper bound. An earlier end date stretches to 23:59:59 on that day, so
                    // oper_date values during that day still fall inside the between range.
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
            if (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
            {
                // brandNo becomes a prefix pattern, so "B1" matches B1, B10 and B1X. The clause
                // GetSqlString adds reads it as @item_brand.
                p.Add(new SqlParameter("@item_brand", conditions["brandNo"].ToObject<string>().Trim() + "%"));
            }
            return p;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each union half joins the sales flow to item info by item_no and groups by flow
            // branch and item brand. The first half nets all sales, and the second nets only rows
            // with a card_id. The left join keeps flow rows that have no item info, but their null
            // item_brand then fails the inner join on t_bd_item_brand, so those sales leave the
            // report. The outer query adds up the halves per branch and brand: 500 net and 200 on
            // cards gives vip_percent 0.4, and net sales of 0 give 0.
            string sqlConditions = @"select 
	                            sum(a.sale_money) as sale_money,
	                            sum(a.vip_salemoney) as vip_salemoney,
                                case when isnull(sum(a.sale_money),0)=0 then 0.0 else isnull(sum(a.vip_salemoney),0)/isnull(sum(a.sale_money),0) end as vip_percent,
	                            b.branch_no,
	                            b.branch_name,
	                            c.item_brand,
	                            c.item_brandname
                            from (
	                            select  distinct
			                            sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money,			
			                            0.00 as vip_salemoney, 
			                            t_rm_saleflow.branch_no as branch_no,
			                            t_bd_item_info.item_brand as item_brand
	                            FROM	t_rm_saleflow left join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no
	                            where	t_rm_saleflow.oper_date between @from and @to {0}
	                            group by t_rm_saleflow.branch_no, t_bd_item_info.item_brand
	                            union
	                            select  distinct
			                            0.00 as sale_money,			
			                            sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end)  as vip_salemoney, 
			                            t_rm_saleflow.branch_no as branch_no,
			                            t_bd_item_info.item_brand as item_brand
	                            FROM	t_rm_saleflow left join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no
	                            where	t_rm_saleflow.oper_date between @from and @to and
                                        t_rm_saleflow.card_id <> '' {0}
	                            group by t_rm_saleflow.branch_no, t_bd_item_info.item_brand
                            ) a
                            inner join t_bd_branch_info b with(nolock) on left(a.branch_no,4) = b.branch_no
                            inner join t_bd_item_brand c with(nolock) on a.item_brand = c.item_brand
                            group by b.branch_no,b.branch_name ,c.item_brand,c.item_brandname";
            // The clauses name columns from both the flow and item tables, which every union half
            // joins. They fill {0} in both halves so totals and card sales share the same filters.
            StringBuilder wherebuilder = new StringBuilder();
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                wherebuilder.Append(" and t_rm_saleflow.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                wherebuilder.Append(" and t_rm_saleflow.sale_man like @sale_id ");
            }
            if (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
            {
                wherebuilder.Append(" and t_bd_item_info.item_brand like @item_brand ");
            }
            return string.Format(sqlConditions, wherebuilder.ToString());
        }
        protected override string GetSumSqlString()
        {
            // The totals ratio is rebuilt from the summed columns with the same zero guard, so
            // each branch-brand row counts in proportion to its sales.
            return @"sum(sale_money) as sale_money,
                    sum(vip_salemoney) as vip_salemoney,
                    case when isnull(sum(sale_money),0)=0 then 0.0 else isnull(sum(vip_salemoney),0)/isnull(sum(sale_money),0) end as vip_percent";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // Shows the ratio column as a percentage with two decimals in the export, so 0.4
            // appears as 40.00%.
            dic.Add("vip_percent", "0.00%");
        }
    }

    public class RptVipSaleProportionForBrandDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public decimal sale_money { get; set; }
        public decimal vip_salemoney { get; set; }
        public decimal vip_percent { get; set; }
    }
}
