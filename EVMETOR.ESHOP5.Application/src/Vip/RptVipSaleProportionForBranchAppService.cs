/*
 * Builds a per-branch report that sets net sales beside net sales made on a card, for the shared
 * report base class to run. GetParams turns the request's conditions into SQL parameters, and
 * GetSqlString builds the query text that uses them. Both methods test the same keys, so a
 * parameter and its clause always appear together. GetSumSqlString gives a totals fragment over
 * the columns the query returns, rows sort by branch, and the ratio column gets a percentage
 * export format.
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
    public class RptVipSaleProportionForBranchAppService : BaseReportAppService<RptVipSaleProportionForBranchDTO>
    {
        /// <summary>
        /// A missing or blank date leaves that side open through the wide defaults. A beginDate is
        /// used exactly as parsed, including any time part it carries.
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
                    // An end date of today or later, when time is supplied, is cut off at that
                    // moment. Otherwise the end date is stretched to 23:59:59 of that day so the
                    // between test covers the whole day: an end date at midnight becomes that same
                    // day at 23:59:59.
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
                // The trailing % turns the like filter into a prefix match, so branchNo "01"
                // matches every branch code starting with 01. Trim stops surrounding spaces from
                // becoming part of the prefix.
                p.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                p.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            return p;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both union halves net sales per branch with one sign rule: sell_way 'C' counts 0,
            // 'B' is subtracted and any other value is added, so rows of 100 (A), 30 (B) and 50
            // (C) net to 70. The second half keeps only rows with a non-empty card_id. Flow branch
            // codes are cut to four characters to meet four-character branch rows, so 010201 and
            // 010202 both land on 0102. vip_percent is 0 when net sales are 0, and 300 card sales
            // of 1200 gives 0.25.
            string sqlConditions = @"select 
	                            isnull(sum(b.sale_money),0) as sale_money,
	                            isnull(sum(b.vip_salemoney),0) as vip_salemoney,
                                case when isnull(sum(b.sale_money),0)=0 then 0.0 else isnull(sum(b.vip_salemoney),0)/isnull(sum(b.sale_money),0) end as vip_percent,
	                            a.branch_no,
	                            a.branch_name
                            from t_bd_branch_info a with(nolock)
                            inner join (
	                            select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money,
			                            0.00 as vip_salemoney, 
			                            branch_no
	                            FROM	t_rm_saleflow with(nolock)
	                            where	oper_date between @from and @to {0}
	                            group by branch_no
	                            union
	                            select 0.00 as sale_money ,
			                            sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as vip_salemoney,
			                            branch_no
	                            FROM	t_rm_saleflow with(nolock)
	                            where	oper_date between @from and @to and
			                            card_id <> '' {0}
	                            group by branch_no
                            ) b on a.branch_no = left(b.branch_no,4)
                            where len(a.branch_no)=4
                            group by a.branch_no,a.branch_name";
            // The filters fill the {0} slot in both union halves, so totals and card sales cover
            // the same rows. The SQL must hold no other braces, because string.Format reads them
            // as placeholders.
            StringBuilder wherebuilder = new StringBuilder();
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                wherebuilder.Append(" and branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                wherebuilder.Append(" and sale_man like @sale_id ");
            }
            return string.Format(sqlConditions, wherebuilder.ToString());
        }
        /// <summary>
        /// The ratio is rebuilt from the summed columns with the same zero guard, not added up from
        /// row ratios. Branches at 100 of 200 and 0 of 800 give 0.1, where adding the row ratios
        /// would give 0.5.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"sum(sale_money) as sale_money,
                    sum(vip_salemoney) as vip_salemoney,
                    case when isnull(sum(sale_money),0)=0 then 0.0 else isnull(sum(vip_salemoney),0)/isnull(sum(sale_money),0) end as vip_percent";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Shows the ratio as a percentage in the export, so 0.25 appears as 25.00%.
        /// </summary>
        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            dic.Add("vip_percent", "0.00%");
        }
    }

    public class RptVipSaleProportionForBranchDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal sale_money { get; set; }
        public decimal vip_salemoney { get; set; }
        public decimal vip_percent { get; set; }
    }
}
