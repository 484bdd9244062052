/*
 * Supplies the SQL text, totals expression, parameters and default sort for a per-sheet purchase
 * report, as overrides of the base purchase report class. GetSqlString builds a query grouped by
 * sheet over approved sheet masters, joined to detail rows that are converted to their combined
 * item. It then adds WHERE clauses only for conditions whose trimmed value is non-blank. GetParams
 * binds one parameter for each of those clauses under the same checks, so both methods must change
 * together. GetSumSqlString totals the per-sheet columns, and supplier names are masked unless the
 * current branch may see them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Per-sheet report. It builds its own SQL, grouping approved PI (receipt) and RO (return)
    /// sheets by sheet.
    /// </summary>
    public class RptPurchaseItemQuerySheetAppService : BasePurchaseReportAppService<RptPurchaseItemQuerySheetDTO>
    {

        /// <summary>
        /// Returns one SQL string with the filters and GROUP BY already inlined. The supplier-name
        /// column is chosen from the branch check below.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Stays false unless the branch check passes, so the supplier name is masked by
            // default.
            bool isShow = false;
            // The branch visibility setting is looked up on every call, so a change to it takes
            // effect on the next query.
            BranchService branchService = new BranchService();
            // Branch "0000", or a branch whose supplier-visible setting is "1", may see supplier
            // names.
            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                isShow = true;
            }
            // Detail rows for combined items are converted to the combined item: quantities are
            // divided by the split item_qty and the price is multiplied by it, so amounts stay the
            // same. Example: 12 units at 1.00 with item_qty 6 become 2 units at 6.00. When no
            // combination row exists, the factor is 1.
            string querySql = @"
                            SELECT   c.sheet_no,c.branch_no,
                            		 branch_name=(select top 1 branch_name from t_bd_branch_info where branch_no= c.branch_no),
                                     c.supcust_no,
                            		 sup_name=( SELECT top 1 {1} FROM t_bd_supcust_info WHERE  c.supcust_no=supcust_no ),
                                     c.voucher_no,c.oper_date,c.work_date,
                                     c.oper_id,
                                     oper_name=(select top 1 oper_name from t_sys_operator where oper_id=c.oper_id), 
                                     c.confirm_man,
                                     confirm_manname=(select top 1 oper_name from t_sys_operator where oper_id=c.confirm_man),  
                                     '已审核' as approve_flag, c.memo, 
                                     isnull((select pay_name from t_bd_payment_info where pay_flag = '2' and pay_way = isnull((select top 1 pay_way from t_fm_recpay_flow where voucher_no = c.sheet_no),'')),'') as pay_way,
                                     (sum(case c.trans_no when 'PI' then (b.real_qty + isnull(b.send_qty,0)) else 0 end)- sum(case c.trans_no when 'RO' then (b.real_qty + isnull(b.send_qty,0)) else 0 end)) as sml_real_qty, --小计数量  
                            		 (sum(case c.trans_no when 'PI' then b.real_qty * b.valid_price  else 0 end )-sum(case c.trans_no when 'RO' then b.real_qty * b.valid_price  else 0 end )) as sml_sub_amt,--小计金额
                            		 sum(case when c.trans_no ='PI' then b.real_qty * b.valid_price  / (1 + b.tax)
                            		          when c.trans_no ='RO' then b.real_qty * b.valid_price / (1 + b.tax) * -1
                            		          when c.trans_no ='CO' and left(c.voucher_no,2)='PI' then b.real_qty * b.valid_price/ (1 + b.tax)
                            		          when c.trans_no ='CO' and left(c.voucher_no,2)='RO' then b.real_qty * b.valid_price / (1 + b.tax) * -1 else 0 end) 
                            		          as sub_tax_amt,---不含税金额
                            	      ((sum(case c.trans_no when 'PI' then b.real_qty * b.valid_price  else 0 end )-
                            		    sum(case c.trans_no when 'RO' then b.real_qty * b.valid_price  else 0 end ))-
                            	        ( sum(case when c.trans_no ='PI' then b.real_qty * b.valid_price  / (1 + b.tax)
                            				       when c.trans_no ='RO' then b.real_qty * b.valid_price / (1 + b.tax) * -1
                            				       when c.trans_no ='CO' and left(c.voucher_no,2)='PI' then b.real_qty * b.valid_price  / (1 + b.tax)
                            				       when c.trans_no ='CO' and left(c.voucher_no,2)='RO' then b.real_qty * b.valid_price / (1 + b.tax) * -1
                            				       else 0 end))) as tax_amt, 
                            		  sum(case c.trans_no when 'PI' then b.real_qty else 0 end) as real_qty,---销售数量 
                            		  sum(case c.trans_no when 'PI' then b.real_qty * b.valid_price  else 0 end ) as sub_amt,  --销售金额
                            		  sum(case c.trans_no when 'RO' then b.real_qty else 0 end)*-1 as return_qty, ---退货数量 
                            		  sum(case c.trans_no when 'RO' then b.real_qty * b.valid_price  else 0 end )*-1 as return_amt  ---退货金额 
                            FROM    t_pm_sheet_master c  left join                             
                            (select w.come_num,w.flow_id,w.large_qty,w.memo,w.order_qty,w.orgi_price,
                                    w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty,
                                    w.sale_price,
                                    w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,
                                    w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,
                                    isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no
                                                		where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no 
                             from t_pm_sheet_detail w) b on b.sheet_no = c.sheet_no 
                            
                            {0}";
            // Each clause here must be paired with a parameter from GetParams under the same
            // condition check, otherwise the query references an unbound parameter.
            StringBuilder sbWhere = new StringBuilder();
            // Only receipt and return sheets that are approved are counted.
            sbWhere.Append(" AND ( c.trans_no = 'PI' or c.trans_no = 'RO' )");
            sbWhere.Append(" AND c.approve_flag='1'");
            // Only the clause is added here; GetParams binds the value and widens the end date, so
            // the two conditions must stay identical.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                sbWhere.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                sbWhere.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // Prefix match: GetParams appends "%", so a branch_no of "01" also matches "0101"
                // and "0102".
                sbWhere.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<String>().Trim()))
            {
                // Exact match that narrows the PI/RO filter above. Any value other than PI or RO
                // therefore returns no rows.
                sbWhere.Append(" AND c.trans_no =@sheet_type");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                // Bound with the bracket prefix stripped in GetParams.
                sbWhere.Append(" AND c.supcust_no = @supcust_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<String>().Trim()))
            {
                // Prefix match on the handling person, with "%" appended in GetParams.
                sbWhere.Append(" AND c.order_man LIKE @order_man");
            }
            //经营区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                //由于该值是查询到一级的
                sbWhere.Append(" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }
            //当前操作员授权机构
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //admin操作员跳过
            if (currentOperId != "1001")
            {
                // The grant list is compared against the first four characters of the branch
                // number, so sub-branches fall under their parent's grant.
                if (!string.IsNullOrEmpty(grantBranch))
                {
                    // grantBranch is concatenated straight into the SQL text, so its contents end
                    // up in the query unchanged.
                    sbWhere.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                }
                else
                {
                    // An empty grant list yields a condition that is never true, so the operator
                    // gets no rows rather than every branch.
                    sbWhere.Append(" AND 1=2");
                }
            }
            // GROUP BY is appended after all filters, so any clause added later must go before it.
            // Every selected non-aggregate column must stay in this list.
            sbWhere.Append(@"  group by c.sheet_no,c.voucher_no,c.branch_no,c.branch_no,c.oper_id,c.oper_date,
                                           c.confirm_man,c.work_date,c.supcust_no,c.memo");
            // The group-by clause is always appended, so the WHERE branch is always taken, and
            // "1=1" lets every clause start with AND.
            string sqlWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            // The second format argument fills {1}, the supplier-name column, and masks it when
            // supplier names may not be shown.
            string sResult = string.Format(querySql, sqlWhere, isShow ? "sup_name" : "'****'");

            // The string still contains @-parameters. It must be run with the list from GetParams.
            return sResult;
        }

        /// <summary>
        /// Column meanings, traced: a sheet with PI real_qty 10 and send_qty 2, plus RO real_qty 3,
        /// gives sml_real_qty 9, real_qty 10 and return_qty -3. For amounts, PI 100 and RO 20 give
        /// sub_amt 100, return_amt -20 and sml_sub_amt 80. sub_tax_amt removes tax per line: 113 at
        /// tax 0.13 becomes 100. tax_amt is sml_sub_amt minus sub_tax_amt.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Totals row over the per-sheet rows. The names must match the aliases in the sheet
            // query.
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt";
        }

        // 处理参数
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds only the parameters this report's SQL uses. Item, class and brand filters are
            // not bound here.
            List<SqlParameter> parms = new List<SqlParameter>();

            // This check must match the one in GetSqlString, or @beginDate is referenced but
            // unbound, or bound but unused.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // When the token converts to a null DateTime, the 1900-01-01 fallback below is
                // bound instead.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                DateTime startDate = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    startDate = beginDate.Value;
                }

                parms.Add(new SqlParameter("@beginDate", startDate));
            }

            //结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The fallback upper bound is used when the end token converts to null.
                DateTime endDate_temp = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, when a time is supplied, is capped at that
                    // time rather than at the end of the day. Example: an end date of tomorrow
                    // with time 14:30 today binds 14:30 today. Past dates, or a missing time, use
                    // 23:59:59 of the given day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate_temp = time.Value;
                    }
                    else
                    {
                        // The end date is pushed to 23:59:59 so the whole of that day is included.
                        endDate_temp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                // The date bounds are compared inclusively (>= and <=) in GetSqlString.
                parms.Add(new SqlParameter("@endDate", endDate_temp));
            }

            //机构编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The value is trimmed before "%" is appended. This matches the LIKE clause in
                // GetSqlString.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            //经办人
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<String>().Trim()))
            {
                // The order_man prefix is bound the same way as branch_no.
                parms.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<String>().Trim() + "%"));
            }

            //单据类型
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<String>().Trim()))
            {
                // Bound without a wildcard because the SQL compares it with =.
                parms.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<String>().Trim()));
            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                string s = conditions["supcust_no"].ToObject<String>().Trim();
                // Input such as "[S001]name" is bound as "S001". It is matched with =, not LIKE,
                // so the value must be exact.
                if (s.IndexOf('[') == 0 && s.Contains('[') && s.Contains(']'))
                {
                    // Since "[" is at index 0, "]" is at index 1 or later, so the length is never
                    // negative. Example: "[S001]x" has "]" at 5, giving Substring(1, 4) = "S001",
                    // while "[]x" yields an empty string.
                    s = s.Substring(1, s.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", s));
                }
                else
                {
                    // Input without a leading "[" and a closing "]" is bound as typed after
                    // trimming.
                    parms.Add(new SqlParameter("@supcust_no", s));
                }
            }
            //经营区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                // The prefix is matched against branch_clsno, not branch_no. It selects the
                // branches whose class starts with the given area.
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }

            // The list holds only the parameters whose condition is non-blank. It may be empty,
            // and GetSqlString still needs none when no filter applies.
            return parms;
        }

        /// <summary>
        /// Returns true when at least one supplier row matches both the number and the flag. Null
        /// arguments are replaced with empty strings before binding.
        /// </summary>
        private bool checkSupplyNo(String supcust_no, String supcust_flag)
        {
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // A new repository is created for each call, and every matching row is loaded only to
            // be counted.
            List<t_bd_supcust_info> suppliers = new EvmetorRepository().Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList<t_bd_supcust_info>();

            if (suppliers.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rows are ordered by sheet number unless the caller asks for another sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no";
        }
    }
}
