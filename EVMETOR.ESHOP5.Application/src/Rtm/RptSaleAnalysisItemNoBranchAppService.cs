/*
 * Builds the SQL and parameters for a per-item sales analysis report, read from daily sales
 * summaries, with optional stock, purchase-in and sales-velocity columns. GetSqlString assembles
 * the query text, and GetParams produces the SqlParameter list whose names must match the
 * placeholders that query uses. GetSumSqlString gives the totals columns and GetDefaultSort the
 * ordering, both applied to the rows the query returns. Both SQL and parameter building read the
 * same condition keys and the same two system settings, so a filter only works when both methods
 * add it under the same condition. Result rows bind to RptSaleAnalysisItemNoBranchDTO by column
 * name.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report service whose overrides supply the query text, parameters, total columns and default
    /// sort, which are then run and paged through BaseReportAppService.
    /// </summary>
    public class RptSaleAnalysisItemNoBranchAppService : BaseReportAppService<RptSaleAnalysisItemNoBranchDTO>
    {

        /// <summary>
        /// Builds the report query in one StringBuilder: select list, an aggregated subquery e over
        /// t_rm_daysum, joins to item master and lookup tables, optional purchase-in subqueries,
        /// and a final zero-sale filter. The subquery's WHERE clause is collected separately in
        /// sbWhere and put in at the {0} placeholder by the last string.Format, so the text must
        /// hold no other unescaped braces by that point.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSelect = new StringBuilder();
            // Derived columns work on e.sum_amt and e.sum_qty. For example sum_amt 113 and
            // sale_tax 0.13 give not_tax_amt 113/1.13 = 100 and tax_amt 13. With sum_qty 3 and
            // sale_price 40, real_sale_price is 90/3 = 30 and dct_rate is 30/40 = 0.75. A zero
            // quantity falls back to the list price and a rate of 1.00, so neither expression
            // divides by zero. A combine_sta code the CASE does not list comes out as null.
            sbSelect.Append(@"select 
b.item_name as item_name,
b.price,   b.item_subno,
b.item_subname,   
b.unit_no,   
b.item_size,b.item_picture,
b.item_clsno as item_clsno,
c.item_clsname,
b.item_brand,
b.year_no,sn.season_name, CONVERT(VARCHAR(15), b.newprod_tiem, 23) AS newprod_tiem,
(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta,
ib.item_brandname,
round(isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0),4) as not_tax_amt,
round(e.sum_amt - (isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0)),4) as tax_amt,
b.sale_tax,isnull(h.stock_qty,0) as stock_qty,b.sale_price AS sale_branch_price,
b.sale_price * e.sum_qty as ori_sale_amt,
case when e.sum_qty = 0 then b.sale_price else round(e.sum_amt / e.sum_qty, 4) end as real_sale_price,
case when e.sum_amt = 0 or e.sum_qty = 0 or b.sale_price = 0 then 1.00 else round(e.sum_amt / e.sum_qty / b.sale_price, 4) end as dct_rate,
fa.fabric_name, pf.price_feature_name, ag.age_name, ");
            // With stat_pursale set to "1", the purchase-in and sales-velocity columns are
            // selected from the f, g and i joins that are added further down under the same
            // condition.
            if (conditions.ContainsKey("stat_pursale") && conditions["stat_pursale"].ToString().Trim() == "1")
            {
                sbSelect.Append(@"f.last_pi_date, isnull(f.last_pi_qty, 0) as last_pi_qty, f.first_pi_date,
isnull(f.total_pi_qty, 0) as total_pi_qty, isnull(f.total_pi_time, 0) as total_pi_time,
isnull(g.week_sale_qty, 0) as week_sale_qty, isnull(i.avg_sale_qty, 0) as avg_sale_qty, ");
            }
            else {
                // Without the purchase joins, zero constants keep total_pi_qty and total_pi_time
                // in the result, so the SUMs in GetSumSqlString still find both columns.
                sbSelect.Append("0.00 as total_pi_qty, 0 as total_pi_time, ");
            }
            // Subquery e collapses the daily summary to one row per item_no. For example sale 10,
            // returned 2 and given 1 give sum_qty 10 - 2 + 1 = 9, while sum_amt counts only sale
            // minus return amounts. The {0} is where the date, item, branch and permission filters
            // go. Inside e, alias b is t_pc_branch_price, matched on the first four characters of
            // the branch number, and t is the branch record.
            sbSelect.Append(@"e.*                 
FROM (
select a.item_no,
round(sum(isnull(a.sale_qty,0)),4) as sale_qty,   
round(sum(isnull(a.sale_amt,0)),4) as sale_amt,
round(sum(isnull(a.ret_qty,0)),4) as ret_qty, 
round(sum(isnull(a.ret_amt,0)),4) as ret_amt,   
round(sum(isnull(a.giv_qty,0)),4) as giv_qty,   
round(sum(isnull(a.giv_amt,0)) ,4) as giv_amt,  
round(sum(isnull(a.dct_amount,0)),4) as pre_amt,
round(sum(isnull(a.sale_qty,0))-sum(isnull(a.ret_qty,0)) +sum(isnull(a.giv_qty,0)),4) as sum_qty,
round(sum(isnull(a.sale_amt,0))-sum(isnull(a.ret_amt,0)),4) as sum_amt
from t_rm_daysum a with(nolock)
left join t_pc_branch_price b with(nolock) on a.item_no = b.item_no and left(a.branch_no,4) = b.branch_no
inner join t_bd_branch_info t with(nolock) on t.branch_no = a.branch_no 
{0}
group by a.item_no) e
");

            // Outside e, alias b is rebound to the item master. Every AND fragment appended after
            // this line extends the ON condition of this inner join, so items that fail any of
            // them drop out of the report.
            sbSelect.Append(" inner join t_bd_item_info b with(nolock) on e.item_no = b.item_no ");

            // Class and brand permission fragments from the base class are appended straight after
            // the join condition and filter the item master alias b.
            string classGrantFilter = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSelect.Append(classGrantFilter);
            string brandGrantFilter = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSelect.Append(brandGrantFilter);

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND  (b.season_no = @season_id)");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND CONVERT(VARCHAR(15), b.newprod_tiem, 23) like @online_year");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND b.item_subno LIKE @item_subno");
            }

            // Setting "1" turns the class and brand filters into multi-value lists split on
            // semicolons. GetParams reads the same setting, so the numbered placeholders here and
            // the numbered parameters there match.
            var stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    // For example "01;02" becomes "b.item_clsno like @item_clsno_0 or b.item_clsno
                    // like @item_clsno_1", and GetParams binds these as the prefixes 01% and 02%.
                    string item_clsno = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] clss = item_clsno.Split(';');
                    string str_item_clsno = "";
                    if (clss != null && clss.Length > 0)
                    {
                        for (int i = 0; i < clss.Length; i++)
                        {
                            if (i == 0)
                            {
                                str_item_clsno += " b.item_clsno like @item_clsno_" + i;
                            }
                            else
                            {
                                str_item_clsno += "  or b.item_clsno like @item_clsno_" + i;
                            }
                        }
                    }
                    // The OR list is wrapped in parentheses so it is ANDed with the join condition
                    // as one whole and does not split it.
                    sbSelect.Append(" AND ( " + str_item_clsno + ") ");
                }
                else
                {
                    sbSelect.Append(" AND b.item_clsno LIKE @item_clsno");
                }

            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Without multi-select, setting "1" matches the brand code exactly, and any other
                // value matches it as a prefix. GetParams checks the same setting to decide
                // whether to add the % suffix.
                string str_oneLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    string item_brand = conditions["item_brand"].ToObject<string>().Trim();
                    string[] brands = item_brand.Split(';');
                    string str_item_brand = "";
                    if (brands != null && brands.Length > 0)
                    {
                        for (int i = 0; i < brands.Length; i++)
                        {
                            if (i == 0)
                            {
                                str_item_brand += " b.item_brand like @item_brand_" + i;
                            }
                            else
                            {
                                str_item_brand += "  or b.item_brand like @item_brand_" + i;
                            }
                        }
                    }
                    sbSelect.Append(" AND ( " + str_item_brand + ") ");
                }
                else if (str_oneLevel6bit == "1")
                {
                    sbSelect.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sbSelect.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND b.combine_sta LIKE @combine_sta");
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND b.fabric_no = @fabric_no ");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND b.price_property = @price_property ");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND b.age_id = @age_id ");
            }
            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND b.build_date >= @build_bdate ");
            }
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                sbSelect.Append(" AND b.build_date <= @build_edate ");
            }

            // Lookup tables are left joined so items missing a class, season or brand row still
            // appear with null names. Subquery h sums stock per item over the branches that match.
            sbSelect.Append(@" left join t_bd_item_cls c with(nolock) on c.item_clsno = b.item_clsno
left join t_bd_season_code sn with(nolock) on sn.season_id = b.season_no
left join t_bd_item_brand ib with(nolock) on ib.item_brand = b.item_brand
left join (
select item_no, sum(stock_qty) as stock_qty
from t_im_branch_stock with(nolock)
");
            // With a branch filter, stock counts only branches whose number starts with the given
            // prefix. Without one, it is summed across all branches.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSelect.Append("where branch_no like @branch_no ");
            }
            sbSelect.Append(@"group by item_no
) h on e.item_no = h.item_no
left join t_bd_fabric_code fa with(nolock) on b.fabric_no = fa.fabric_id
left join t_bd_price_feature_code pf with(nolock) on b.price_property = pf.price_feature_id
left join t_bd_age_group ag with(nolock) on b.age_id = ag.age_id
");
            // Optional purchase-in (trans_no 'PI') and sales-velocity joins. hqlFlow restricts
            // each inner query to the same item and branch prefixes as the main filters, reusing
            // the @item_no and @branch_no parameters.
            if (conditions.ContainsKey("stat_pursale") && conditions["stat_pursale"].ToString().Trim() == "1")
            {
                string hqlFlow = string.Empty;

                if (conditions.ContainsKey("item_no"))
                {
                    string item_no = conditions["item_no"].ToString().Trim();
                    if (item_no.Length > 0)
                    {
                        hqlFlow = "and item_no like @item_no ";
                    }
                }

                if (conditions.ContainsKey("branch_no"))
                {
                    string branch_no = conditions["branch_no"].ToString().Trim();
                    if (branch_no.Length > 0)
                    {
                        hqlFlow += "and branch_no like @branch_no ";
                    }
                }
                // The window is relative to today: lastDayDate is yesterday and weekTime is eight
                // days back, so the inclusive BETWEEN covers the eight days ending yesterday.
                DateTime d1 = DateTime.Today;
                var lastDayDate = d1.AddDays(-1);

                var weekTime = lastDayDate.AddDays(-7);
                // Format slots: {0} is hqlFlow, {1} and {2} are the week window bounds, and {3} is
                // today. Subquery f takes the total, count and first and last dates of PI flows
                // plus the quantity on the flow with the highest flow_id. Subquery i divides net
                // sales since the first PI by the inclusive day count, so 50 units with a first PI
                // nine days ago give 50 / (9 + 1) = 5. The {0} left for the final Format has been
                // consumed here.
                sbSelect.AppendFormat(@"left join (
  select a.item_no, a.last_pi_date, a.total_pi_qty, a.total_pi_time, a.first_pi_date,
  b.real_qty as last_pi_qty
  from (
    select item_no,
    max(oper_date) as last_pi_date, max(flow_id) as last_flow_id, min(oper_date) as first_pi_date,
    sum(real_qty) as total_pi_qty, count(distinct voucher_no) as total_pi_time
    from t_im_flow with(nolock)
    where trans_no = 'PI' {0}
    group by item_no
  ) a
  inner join t_im_flow b with(nolock) on a.last_flow_id = b.flow_id
) f on e.item_no = f.item_no
left join (
  select item_no,
  sum(sale_qty - ret_qty + giv_qty) as week_sale_qty
  from t_rm_daysum with(nolock)
  where oper_date between '{1:yyyy-MM-dd}' and '{2:yyyy-MM-dd}' {0}
  group by item_no
) g on e.item_no = g.item_no
left join (
  select a.item_no,
  sum(b.sale_qty - b.ret_qty + b.giv_qty) / (datediff(dd, a.first_pi_date, '{3:yyyy-MM-dd}') + 1) as avg_sale_qty
  from (
    select item_no, convert(char(10), min(oper_date), 23) as first_pi_date
    from t_im_flow with(nolock)
    where trans_no = 'PI' {0}
    group by item_no
  ) a 
  inner join t_rm_daysum b with(nolock) on a.item_no = b.item_no
  where b.oper_date between a.first_pi_date and '{3:yyyy-MM-dd}'
  group by a.item_no, a.first_pi_date
) i on e.item_no = i.item_no
", hqlFlow, weekTime, lastDayDate, DateTime.Today);
            }

            // This outer WHERE filters the joined rows. When zero_sale is absent, no row is
            // dropped for its quantity.
            if (conditions.ContainsKey("zero_sale"))
            {
                string zero_sale = conditions["zero_sale"].ToString().Trim();
                if (zero_sale != "1")
                {
                    sbSelect.Append("where e.sum_qty <> 0 ");
                }
                else {
                    // AND binds tighter than OR, so this keeps items with nonzero net quantity
                    // plus items with zero net quantity that still have stock.
                    sbSelect.Append("where e.sum_qty <> 0 or e.sum_qty = 0 and isnull(h.stock_qty, 0) <> 0 ");
                }
            }
            // Conditions for subquery e's WHERE clause. They refer to aliases a, b and t as
            // defined inside that subquery.
            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // Here b is the branch price row joined inside e, so the counter filter applies to
                // the price record of the sale's branch.
                sbWhere.Append(" AND  b.counter_id = @rm_counter ");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ISNULL(t.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps sales from branches whose first four characters form a branch number whose
                // trade type equals @trade_type, which GetParams fills from divOrganizationType.
                sbWhere.Append(" AND LEFT(ISNULL(t.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            string str_a = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(str_a);
            // The "1=1" lets every fragment start with AND. When nothing was added, {0} becomes
            // empty and e aggregates every daily summary row.
            string wherestr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // Only the single {0} placeholder is left in the text at this point. It is replaced
            // with the WHERE clause inside subquery e.
            string sqlstr = string.Format(sbSelect.ToString(), wherestr);
            return sqlstr;
        }
        /// <summary>
        /// Totals columns, computed over the report rows. Each alias must be a column returned by
        /// GetSqlString's query, which is why the purchase totals are always selected, even as
        /// zeros.
        /// </summary>
        protected override String GetSumSqlString()
        {

            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
SUM(sum_amt) AS sum_amt,SUM(stock_qty) AS stock_qty,
SUM(ori_sale_amt) AS ori_sale_amt,SUM(total_pi_qty) AS total_pi_qty,
SUM(total_pi_time) AS total_pi_time";
        }

        /// <summary>
        /// Builds parameters for the placeholders GetSqlString emits, under the same condition
        /// checks. Text filters used with LIKE get a trailing % so they match by prefix, while
        /// exact-match fields are passed unchanged. time, when given, is used as the upper bound
        /// for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // An empty or unreadable begin date becomes a fixed early date, so the >= filter
                // lets every row through.
                DateTime? bdate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime temp = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bdate.HasValue)
                {
                    temp = bdate.Value;
                }
                parms.Add(new SqlParameter("@beginDate", temp));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? edate = conditions["endDate"].ToObject<DateTime?>();
                DateTime temp = new DateTime(9999, 1, 1, 0, 0, 0);
                if (edate.HasValue)
                {//结束日期是当天，查询条件时间取当前最新时间
                    // An end date of today or later uses the supplied current time, so the bound
                    // reaches the latest data.
                    if (DateTime.Compare(edate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        temp = time.Value;
                    }
                    else
                    {
                        // Earlier end dates are stretched to 23:59:59 of that day, so the <=
                        // comparison includes the whole day.
                        temp = edate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parms.Add(new SqlParameter("@endDate", temp));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch numbers match by prefix, so a parent code also takes in every branch
                // beneath it. The same parameter serves the subquery, the stock join and the
                // purchase joins.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            // Read again here to choose the same parameter layout that GetSqlString used for class
            // and brand.
            var stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    // In multi-select mode, the numbered parameters carry the values the SQL uses,
                    // one prefix pattern per semicolon-separated entry. For example "01;02" gives
                    // @item_clsno_0 = "01%" and @item_clsno_1 = "02%".
                    parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    string[] clss = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < clss.Length; i++)
                    {
                        parms.Add(new SqlParameter("@item_clsno_" + i, clss[i] + "%"));
                    }
                }
                else
                {
                    parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The three branches mirror the brand SQL: numbered prefixes, an exact value, or a
                // single prefix pattern.
                var str_oneLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    string[] brands = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < brands.Length; i++)
                    {
                        parms.Add(new SqlParameter("@item_brand_" + i, brands[i] + "%"));
                    }
                }
                else if (str_oneLevel6bit == "1")
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }


            // The condition key and the parameter name differ: divOrganizationType feeds
            // @trade_type, the name the trade-type subselect in GetSqlString expects.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            //最终精确筛选
            FilterExactQueryFields(conditions, parms);

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // fabric_id and pricefea_id are sent under the SQL names @fabric_no and
                // @price_property.
                parms.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                string strbeginDate = conditions["build_bdate"].ToString().Trim();
                DateTime tbd = new DateTime(1900, 1, 1);
                DateTime.TryParse(strbeginDate, out tbd);
                parms.Add(new SqlParameter("@build_bdate", tbd.Date));
            }

            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                string strbeginDate = conditions["build_edate"].ToString().Trim();
                DateTime ted = new DateTime(9999, 1, 1);
                DateTime.TryParse(strbeginDate, out ted);
                // The upper bound is moved to 23:59:59 of the parsed day, so items built on that
                // day still pass the <= filter.
                ted = new DateTime(ted.Year, ted.Month, ted.Day, 23, 59, 59);
                parms.Add(new SqlParameter("@build_edate", ted));
            }

            //最终精确筛选
            FilterExactQueryFields(conditions, parms);

            return parms;
        }

        /// <summary>
        /// item_no comes through e.*, so it is always present as a sort column.
        /// </summary>
        protected override String GetDefaultSort()
        {
            return "item_no";
        }
    }
    /// <summary>
    /// Result row filled by column name from the report query. Calculated fields follow the SQL
    /// formulas in GetSqlString.
    /// </summary>
    public class RptSaleAnalysisItemNoBranchDTO : BaseReportDTO
    {
        public string item_no { get; set; }//商品编号
        public string item_name { get; set; }//商品名称
        public decimal? stock_qty { get; set; }//库存数量
        public decimal? sale_branch_price { get; set; }//门店售价
        public decimal? sale_amt { get; set; }//销售金额
        public decimal? sale_qty { get; set; }//销售数量
        public decimal? ret_qty { get; set; }//退货数量
        public decimal? ret_amt { get; set; }//退货金额
        public decimal? giv_qty { get; set; }//赠送数量
        public decimal? giv_amt { get; set; }//赠送金额
        public decimal? pre_amt { get; set; }//优惠金额
        public decimal? sum_qty { get; set; }//实际数量
        public decimal? sum_amt { get; set; }//实际金额
        public string item_subno { get; set; }//二级编码
        public string item_subname { get; set; }//商品全名
        public string unit_no { get; set; }//计量单位
        public string item_clsno { get; set; }//商品分类
        public string item_clsname { get; set; }//商品分类名称
        public string item_size { get; set; }//商品规格
        public string item_brand { get; set; }//品牌
        public string item_brandname { get; set; }//品牌名称
        public string combine_sta { get; set; }//商品类别
        public decimal? not_tax_amt { get; set; }//未税金额
        public decimal? tax_amt { get; set; }//税额
        public decimal? sale_tax { get; set; }//销售税率
        public string year_no { get; set; }//年份
        public string season_no { get; set; }//季节编码
        public string season_name { get; set; }//季节名称
        public string newprod_tiem { get; set; }//上市年月
        public decimal? ori_sale_amt { get; set; }//原价金额
        public decimal? real_sale_price { get; set; }//实际售价
        public decimal? dct_rate { get; set; }//折扣
        public string fabric_name { get; set; }//面料名称
        public string price_feature_name { get; set; }//价格属性名称
        public string age_name { get; set; }//年龄段组名称

        /// <summary>
        /// These purchase-in and velocity fields are only selected when stat_pursale is "1".
        /// Otherwise the dates, last_pi_qty, week_sale_qty and avg_sale_qty stay null, and
        /// total_pi_qty and total_pi_time are zero.
        /// </summary>
        public DateTime? first_pi_date { get; set; }
        public DateTime? last_pi_date { get; set; }
        public decimal? last_pi_qty { get; set; }
        public decimal? total_pi_qty { get; set; }
        public Int32? total_pi_time { get; set; }
        public decimal? week_sale_qty { get; set; }
        public decimal? avg_sale_qty { get; set; }
    }
}
