/*
 * Builds the per-brand sales summary report on top of the shared report base. GetSqlString puts a
 * grouped query over daily sales sums together, inserting item, branch and row filter fragments
 * into the two joins and the WHERE clause, and GetParams supplies the parameters those fragments
 * name. GetSumSqlString gives the totals-row expressions and GetDefaultSort the fallback ordering
 * column. On export, HandleExportDatas fills each brand's revenue share and
 * HandleExcelColumnStyleDic registers a percentage format for it. Each user filter is tested with
 * the same key and emptiness check in both query and parameter methods, so every appended "like
 * @name" has a matching parameter.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Per-brand sales summary; the revenue share per brand is added only when exporting.
    /// </summary>
    public class RptSaleSummaryBrandAppService : BaseReportAppService<RptSaleSummaryBrandDTO>
    {
        /// <summary>
        /// Fragment {0} narrows the item join and {1} the branch join, and {2} follows the date
        /// test in WHERE, so every fragment must begin with " AND". Rows whose sales fields are all
        /// null or zero are dropped before grouping. The left join keeps brands that have no
        /// brand-table row, with a null brand name.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Unlike the branch report, the date test compares oper_date as yyyy-mm-dd text
            // against the date parameters, and there is no cash adjustment column.
            string sql = @"SELECT B.item_brand,D.item_brandname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(b.sale_tax,0))) as not_tax_amt,
                             sum(A.avg_cost_amt/(1+isnull(b.sale_tax,0))) as not_tax_cost_amt,
                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A 
	                         inner join t_bd_item_info  B on   A.item_no = B.item_no {0} 
                             inner join t_bd_branch_info C on A.branch_no = C.branch_no {1} 
                             left join t_bd_item_brand  D on   B.item_brand = D.item_brand
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {2} 
                          and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(a.pos_ret_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                         GROUP BY B.item_brand,D.item_brandname ";
            // One builder each for item-join filters, branch-join filters and plain row filters on
            // the daily-sum table.
            StringBuilder strWhere_sale = new StringBuilder();
            StringBuilder strWhere_branch = new StringBuilder();
            StringBuilder strWhere = new StringBuilder();
            // Grants are appended before the user filters here; the order does not matter because
            // every fragment is joined by AND.
            string strWhereAdd3_sale = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere_sale.Append(strWhereAdd3_sale);
            string strWhereAdd4_sale = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere_sale.Append(strWhereAdd4_sale);
            // GetParams appends "%" to the class code, so a class matches all codes that begin
            // with it.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere_sale.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere_sale.Append(" AND B.item_brand like @item_brand ");
            }
            // The branch grant is built on alias C, so sales from branches outside the operator's
            // grant never join and are not summed.
            string strWhereAdd1_branch = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere_branch.Append(strWhereAdd1_branch);
            // Branch number and area both filter the branch join, so brands are summed only over
            // matching branches.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere_branch.Append(" AND C.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                strWhere_branch.Append(" AND C.branch_clsno like @branch_area ");
            }
            // The filter is on the supplier stored on the daily-sum row. Whether it is exact or a
            // prefix match depends only on the parameter value GetParams builds, because LIKE with
            // no wildcard compares the whole value.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND A.main_sup like @sup_no ");
            }
            // Sale way filters the item supply flag on each daily row, also by prefix.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND A.item_sup_flag like @sale_way ");
            }
            // The fragments contain fixed text and grant output only, while user values travel as
            // parameters. The SQL template itself must contain no braces other than the three
            // placeholders.
            string str = string.Format(sql, strWhere_sale, strWhere_branch, strWhere);
            return str;
        }

        /// <summary>
        /// The totals-row rate is recomputed from summed profit and summed revenue instead of
        /// adding the per-brand rates. For example, profits 20 and 30 on revenues 100 and 400 give
        /// 50/500 = 0.10, and a zero revenue total gives 0. No totals are produced for the tax-free
        /// or kb columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate";
        }

        protected override string GetDefaultSort()
        {
            // The name must match a column of the grouped result set.
            return "item_brand";
        }

        /// <summary>
        /// Missing or blank dates become 1900-01-01 and 9999-01-01, so an open range covers all
        /// rows.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginD = conditions["beginDate"].ToObject<DateTime?>();
                if (beginD.HasValue)
                {
                    beginDate = beginD.Value;
                }
            }
            // @beginDate and @endDate are always added, even at their defaults, because the query
            // always names both.
            lst.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endD = conditions["endDate"].ToObject<DateTime?>();
                if (endD.HasValue)
                {
                    // An end date of today or later is capped at the given time; a past end date
                    // runs to 23:59:59 of that day.
                    if (DateTime.Compare(endD.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // When time is null, even an end date of today or later takes the else
                        // branch and runs to 23:59:59 of that day.
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endD.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            lst.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Codes are matched by prefix, so "01" becomes "01%" and also matches "0102".
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string sup_no = conditions["sup_no"].ToObject<string>().Trim();
                // "[code]..." means an exact supplier match on the bracketed code; any other value
                // is a prefix match.
                if (sup_no.IndexOf('[') == 0 && sup_no.Contains('[') && sup_no.Contains(']'))
                {
                    // For "[S01] Foo" the ']' is at index 4, so Substring(1, 3) gives "S01". For
                    // "[]x" the code is empty and matches only an empty supplier.
                    sup_no = sup_no.Substring(1, sup_no.IndexOf(']') - 1);
                    lst.Add(new SqlParameter("@sup_no", sup_no));
                }
                else
                {
                    // Without a leading bracket the whole trimmed text is used as a prefix.
                    lst.Add(new SqlParameter("@sup_no", sup_no + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            return lst;
        }

        /// <summary>
        /// Returns whether a supplier or customer row exists with both the given number and flag;
        /// null arguments are sent as empty strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository repository = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // The raw query loads every matching row into a list, and only whether that list is
            // empty decides the result.
            List<t_bd_supcust_info> lst = repository.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (lst.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The share is computed over the exported list only, after the base handling has run.
        /// </summary>
        protected override void HandleExportDatas(List<RptSaleSummaryBrandDTO> lst)
        {
            base.HandleExportDatas(lst);
            // LINQ's Sum over nullable decimals skips nulls and returns 0 for an empty list, so
            // amt1 always has a value here.
            decimal? amt1 = lst.Sum(c => c.so_amt);
            foreach (RptSaleSummaryBrandDTO dto in lst)
            {
                // A zero total gives a share of 0; e.g. 250 of 1000 revenue gives 0.25, shown as
                // 25.00% by the export format.
                dto.sale_rate = (amt1.HasValue && amt1.Value == 0) ? 0 : dto.so_amt / amt1;
            }
        }

        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // The base entries are added first so the check below can see them.
            base.HandleExcelColumnStyleDic(dic);
            // The key is added only if absent, so a format already set by the base class is kept.
            if (!dic.Keys.Contains("formatSaleRate"))
            {
                dic.Add("formatSaleRate", "0.00%");  
            }
            
        }

    }

}
