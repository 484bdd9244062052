/*
 * Builds a per-branch sales summary report. GetSqlString composes a grouped T-SQL query over daily
 * movement sums, joined to item, branch and approved cash entries, and drops optional filter text
 * into three slots. GetParams supplies the named parameters, keyed off the same condition keys.
 * These overrides serve as hooks for the base report class. Query calls base.Query and then sets
 * each row's quantity and amount share of the returned total.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryBranchAppService : BaseReportAppService<RptSaleSummaryBranchDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Quantity nets off POS returns and adds POS sends, while amount only nets off
            // returns. D has one row per branch, so it repeats on every day row of that branch;
            // MAX takes it once where SUM would multiply it. qty_rate and amt_rate are
            // placeholders that Query fills. Slots {0}, {1} and {2} receive item, branch and
            // general filters.
            string sql = @"SELECT a.branch_no,C.branch_name,
                                sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) as so_qty,
                                0.0 AS qty_rate,
                                sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ) as so_amt,
                                0.0 AS amt_rate,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             MAX(isnull(ao_amt,0)) AS ao_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) + MAX(isnull(ao_amt,0)) AS profitamt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) / ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(b.sale_tax,0))) as not_tax_amt,  --不含税销售金额
                             sum(A.avg_cost_amt/(1+isnull(b.sale_tax,0))) as not_tax_cost_amt,          --不含税销售成本
                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A 
						INNER join t_bd_item_info B on B.item_no = a.item_no {0} 
						INNER join t_bd_branch_info C on a.branch_no = C.branch_no and (A.oper_date >= @beginDate and A.oper_date <= @endDate) {1}
						LEFT join (SELECT a.branch_no,ao_amt = sum(isnull(sheet_amount,0.00)*inout_flag) 
										FROM t_fm_cash_master a 
										WHERE a.approve_flag='1' 
                                        and a.trans_no='AO'
                                        and CONVERT(varchar(10),a.pay_date,121) between @beginDate and @endDate 
									group by a.branch_no) D on A.branch_no = D.branch_no
                        WHERE (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(a.pos_ret_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                        {2}
						GROUP BY A.branch_no,C.branch_name ";
            // Each builder feeds one slot: item filters on B, branch filters on C, and movement
            // filters in WHERE.
            StringBuilder strWhere_sale = new StringBuilder();
            StringBuilder strWhere_branch = new StringBuilder();
            StringBuilder strWhere = new StringBuilder();

            // A clause is added only when its key is present and non-blank after trimming.
            // GetParams adds the parameter under the same test, so the two must change together or
            // the command will lack a parameter the SQL names.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere_sale.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere_sale.Append(" AND B.item_brand like @item_brand ");
            }
            // The text returned by the class and brand grant helpers is appended to the item slot,
            // with B as the alias.
            string strWhereAdd3_sale = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere_sale.Append(strWhereAdd3_sale);
            string strWhereAdd4_sale = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere_sale.Append(strWhereAdd4_sale);

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                strWhere_branch.Append(" AND C.branch_clsno like @branch_area ");
            }           
            // The branch grant is applied to alias C, so it narrows the branch join rather than
            // the WHERE clause.
            string strWhereAdd1_branch = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere_branch.Append(strWhereAdd1_branch);
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere_branch.Append(" AND C.branch_no like @branch_no");
            }
            
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND A.main_sup like @sup_no ");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND A.item_sup_flag like @sale_way ");
            }
            // The SQL contains no other braces; any literal brace added to it would have to be
            // doubled for string.Format.
            string str = string.Format(sql, strWhere_sale, strWhere_branch, strWhere);
            return str;
        }

        protected override string GetSumSqlString()
        {
            // Totals-row expressions over the report's columns. avg_rate is recomputed as summed
            // profit over summed amount rather than by adding row rates, and is 0 when sales are
            // 0. For example, rows 10/100 and 60/300 give 70/400 = 0.175.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(ao_amt) AS ao_amt,SUM(profitamt) AS profitamt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// The two date parameters are always added, because the SQL always references them. Every
        /// other parameter is added only when its condition is non-blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            // Wide defaults leave the range open when a bound is missing or doesn't convert to a
            // date.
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
            lst.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endD = conditions["endDate"].ToObject<DateTime?>();
                if (endD.HasValue)
                {
                    // When the end day is today or later and a time is given, that time becomes
                    // the cutoff. Otherwise the day is extended to 23:59:59, so a past day D with
                    // a midnight time ends at D 23:59:59.
                    if (DateTime.Compare(endD.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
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
                // A trailing % turns LIKE into a prefix match, so "01" matches "01" and "0105".
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string sup_no = conditions["sup_no"].ToObject<string>().Trim();
                // The bracketed form "[S01]name" yields the exact value "S01" with no wildcard,
                // and "[]" yields an empty string. Any other input is matched as a prefix.
                if (sup_no.IndexOf('[') == 0 && sup_no.Contains('[') && sup_no.Contains(']'))
                {
                    sup_no = sup_no.Substring(1, sup_no.IndexOf(']') - 1);
                    lst.Add(new SqlParameter("@sup_no", sup_no));
                }
                else
                {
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
        /// Returns true when at least one supplier/customer row matches both number and flag. Null
        /// arguments are sent as empty strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository repository = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> lst = repository.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (lst.Count == 0)
            {
                return false;
            }
            return true;
        }

        public override List<RptSaleSummaryBranchDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The shares are computed over the rows base.Query returns, so when a position range
            // is given they are shares of that range's total.
            var result = base.Query(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // Enumerable.Sum over decimal? skips null values.
            decimal? qtyCount = result.Sum(e => e.so_qty);
            decimal? amtCount = result.Sum(e => e.so_amt);
            foreach (var d in result)
            {
                // A null or zero total gives 0, and a null so_qty gives a null rate. For example,
                // so_qty 30 out of 120 gives 0.25.
                d.qty_rate = ((null == qtyCount || qtyCount.Value == 0) ? 0 : (d.so_qty / qtyCount));
                d.amt_rate = ((null == amtCount || amtCount.Value == 0) ? 0 : (d.so_amt / amtCount));
            }
            return result;
        }


    }


}
