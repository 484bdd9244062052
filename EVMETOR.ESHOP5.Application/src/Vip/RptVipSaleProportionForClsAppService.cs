/*
 * Builds a report of the share of takings paid by card-holding members, per store and product
 * category. GetParams turns the condition dictionary into SQL parameters, and GetSqlString adds
 * the predicates that reference them under the same tests, so both must see the same conditions or
 * the query names a parameter that was never supplied. GetSumSqlString gives the summary-row
 * columns, GetDefaultSort the ordering, and HandleExcelColumnStyleDic the export format of the
 * share column. The DTO's property names match the query's column aliases.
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
    /// <summary>
    /// Member share per store and product category. Lines whose category has no row in
    /// t_bd_item_cls are excluded by the inner join.
    /// </summary>
    public class RptVipSaleProportionForClsAppService : BaseReportAppService<RptVipSaleProportionForClsDTO>
    {
        /// <summary>
        /// Same date-range rules as the other proportion reports. Filters that are given become
        /// prefix matches, which lets a parent category code take in its sub-categories.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> p = new List<SqlParameter>();
            // These defaults make the range open when no date is given, so an empty filter spans
            // every sale.
            DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime to = new DateTime(9999, 1, 1, 0, 0, 0); ;
            // A blank or whitespace beginDate is skipped, and one that converts to null keeps the
            // 1900 default.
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
                    // An end date of today or later, with a snapshot time supplied, stops at that
                    // time instead of at the end of the day.
                    if (DateTime.Compare(tmpTo.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        // Pushes the bound to 23:59:59 because the query uses an inclusive between
                        // on oper_date, e.g. 2-Mar becomes 2-Mar 23:59:59.
                        to = tmpTo.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // Both dates are always added because both union halves reference @from and @to
            // unconditionally.
            p.Add(new SqlParameter("@from", from));
            p.Add(new SqlParameter("@to", to));
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                // Trimmed and given a trailing percent, e.g. "0101 " becomes "0101%", so a store
                // number also takes in longer sub-branch numbers such as 010101.
                p.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                p.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>()))
            {
                p.Add(new SqlParameter("@item_clsno", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            return p;
        }

        /// <summary>
        /// Union halves split total and member takings per raw branch and category; the outer query
        /// folds them into four-character stores and sums them.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sell way 'B' counts as negative and 'C' as zero, and a non-empty card_id marks a
            // member sale. Since each half holds 0.00 in one money column, union's duplicate
            // removal can only merge rows that are zero in both, which add nothing to the sums.
            // Sales with no item record carry a null item_clsno and fail the inner join to
            // t_bd_item_cls; branches absent from t_bd_branch_info drop out too. A zero total
            // yields a share of 0.0 instead of a divide error.
            string sqlConditions = @"select 
	                            isnull(sum(a.sale_money),0) as sale_money,
	                            isnull(sum(a.vip_salemoney),0) as vip_salemoney,
                                case when isnull(sum(a.sale_money),0)=0 then 0.0 else isnull(sum(a.vip_salemoney),0)/isnull(sum(a.sale_money),0) end as vip_percent,
	                            b.branch_no,
	                            b.branch_name,
	                            c.item_clsno,
	                            c.item_clsname
                            from (
	                            select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money,			
			                            0.00 as vip_salemoney, 
			                            t_rm_saleflow.branch_no as branch_no,
			                            t_bd_item_info.item_clsno as item_clsno
	                            FROM	t_rm_saleflow left join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no
	                            where	t_rm_saleflow.oper_date between @from and @to {0}
	                            group by t_rm_saleflow.branch_no, t_bd_item_info.item_clsno
	                            union
	                            select 
			                            0.00 as sale_money,			
			                            sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as vip_salemoney, 
			                            t_rm_saleflow.branch_no as branch_no,
			                            t_bd_item_info.item_clsno
	                            FROM	t_rm_saleflow left join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no
	                            where	t_rm_saleflow.oper_date between @from and @to  and
                                        t_rm_saleflow.card_id <> '' {0}
	                            group by t_rm_saleflow.branch_no, t_bd_item_info.item_clsno
                            ) a
                            inner join t_bd_branch_info b with(nolock) on left(a.branch_no,4) = b.branch_no
                            inner join t_bd_item_cls c with(nolock) on a.item_clsno = c.item_clsno
                            group by b.branch_no,c.item_clsno,b.branch_name ,c.item_clsname";
            // Stays empty when no filter is given, so {0} vanishes and both halves run on the date
            // range alone.
            StringBuilder wherebuilder = new StringBuilder();
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                wherebuilder.Append(" and t_rm_saleflow.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                wherebuilder.Append(" and t_rm_saleflow.sale_man like @sale_id ");
            }
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>()))
            {
                // Filters on the left-joined item table, so while a category filter is set, sales
                // without an item record are excluded.
                wherebuilder.Append(" and t_bd_item_info.item_clsno like @item_clsno ");
            }
            // string.Format replaces every {0}, so both union halves get the same filter text;
            // only parameter names go into the SQL, the values travel in GetParams' list.
            return string.Format(sqlConditions, wherebuilder.ToString());
        }
        protected override string GetSumSqlString()
        {
            // Summary share comes from the summed columns, so stores with large takings weigh
            // more.
            return @"sum(sale_money) as sale_money,
                    sum(vip_salemoney) as vip_salemoney,
                    case when isnull(sum(sale_money),0)=0 then 0.0 else isnull(sum(vip_salemoney),0)/isnull(sum(sale_money),0) end as vip_percent";
        }
        protected override string GetDefaultSort()
        {
            // Orders by store, so a store's category rows sit together.
            return "branch_no";
        }
        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // Shows the stored fraction as a percentage with two decimals, e.g. 0.1234 appears as
            // 12.34%.
            dic.Add("vip_percent", "0.00%");
        }
    }

    /// <summary>
    /// The two money columns are wrapped in isnull and the share comes from a case that always
    /// yields a number, which fits these non-nullable decimals.
    /// </summary>
    public class RptVipSaleProportionForClsDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal sale_money { get; set; }
        public decimal vip_salemoney { get; set; }
        public decimal vip_percent { get; set; }
    }
}
