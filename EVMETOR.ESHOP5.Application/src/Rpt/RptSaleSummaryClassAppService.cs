/*
 * Builds the sales summary by item class. GetSqlString assembles one aggregate query over the
 * daily sales table, and GetParams supplies the values it names. Both are driven by the same
 * condition keys, so every @name placed in the query has a matching parameter. The other overrides
 * give the totals-row expression and the default sort. On export, HandleExportDatas adds each
 * row's share of total sales, and HandleExcelColumnStyleDic registers the percent format that the
 * share column uses.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryClassAppService : BaseReportAppService<RptSaleSummaryClassDTO>
    {
        #region GetSqlString
        /// <summary>
        /// Returns the SQL with three criteria strings spliced into {0}, {1} and {2} by
        /// string.Format. Each fragment must begin with AND. {0} and {1} extend the ON clauses of
        /// the item and branch inner joins, which filters rows just as WHERE would, and {2} follows
        /// the date test. Any literal brace added to the query text would have to be doubled or
        /// Format would misread it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Quantity nets POS returns and adds delivered quantity, amount nets POS returns, and
            // profit adds kb_amt2 to the stored profit. avg_rate is profit over net sales and is 0
            // when sales are 0 or null, e.g. 20 on 100 gives 0.2. Untaxed figures divide each row
            // by 1 plus the item's sale_tax before summing, so 113 at 0.13 becomes 100. The left
            // join keeps a class number missing from the class table, with a null name. Rows whose
            // listed quantity and amount columns are all zero or null are dropped.
            String sqlString = @"SELECT B.item_clsno,D.item_clsname,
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
                             left join t_bd_item_cls  D on   B.item_clsno = D.item_clsno 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                                {2}
                               and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(a.pos_ret_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                        GROUP BY B.item_clsno,D.item_clsname";
            #region 查询条件
            // The three builders fill {0}, {1} and {2} in that order; the grant strings from the
            // base class go first and the user's filters follow them.
            StringBuilder item_info_sql_criteria = new StringBuilder();
            StringBuilder branch_sql_criteria = new StringBuilder();
            StringBuilder sup_cust_sql_criteria = new StringBuilder();
            //商品权限
            String item_info_grant = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            item_info_sql_criteria.Append(item_info_grant);
            string item_brand_grant = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            item_info_sql_criteria.Append(item_brand_grant);
            //商品大类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                item_info_sql_criteria.Append(" AND B.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !(string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim())))
            {
                item_info_sql_criteria.Append(" AND B.item_brand like @item_brand ");
            }

            //门店
            String branch_grant = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            branch_sql_criteria.Append(branch_grant);
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                branch_sql_criteria.Append(" AND C.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") && !(string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                // branch_area is matched against the branch's class number, not its branch number.
                branch_sql_criteria.Append(" AND C.branch_clsno like @branch_area ");
            }
            //供应商
            if (conditions.ContainsKey("sup_no") && !(string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                // Supplier and sale-way tests read columns of the daily row A itself, so they go
                // into {2} after the date test rather than into a join.
                sup_cust_sql_criteria.Append(" AND A.main_sup like @sup_no ");
            }
            if (conditions.ContainsKey("sale_way") && !(string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                sup_cust_sql_criteria.Append(" AND A.item_sup_flag like @sale_way ");
            }
            String resultSqlString = string.Format(sqlString, item_info_sql_criteria, branch_sql_criteria, sup_cust_sql_criteria);
            return resultSqlString;
            #endregion

        }
        #endregion

        /// <summary>
        /// Totals-row expression whose names match the query's aliases. The rate is recomputed from
        /// summed profit over summed sales rather than by adding row rates: 10 on 100 plus 30 on
        /// 100 gives 40/200 = 0.2.
        /// </summary>
        protected override string GetSumSqlString()
        {
            String sumSqlString = @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate";
            return sumSqlString;
        }
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        /// <summary>
        /// Adds a parameter only under the same key and non-blank test that GetSqlString uses for
        /// its clause. Text filters get a trailing %, making LIKE a prefix match, so branch 01
        /// becomes 01% and matches 01 and 0101.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // The query converts each row's oper_date to its day at midnight, so a begin value
            // carrying a later time of day leaves its own day out. A missing begin falls back to
            // the fixed early constant.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? cond_beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (cond_beginDate.HasValue)
                {
                    beginDate = cond_beginDate.Value;
                }
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));

            // An end date of today or later takes the supplied time when there is one; any other
            // end date gets 23:59:59 added. Either way the end day's midnight stays in range. A
            // missing end falls back to the far-future constant.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? cond_endDate = conditions["endDate"].ToObject<DateTime?>();
                if (cond_endDate.HasValue)
                {
                    //结束日期如果是今天，则加上时间
                    if (DateTime.Compare(cond_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = cond_endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !(string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim())))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            //供应商编号
            if (conditions.ContainsKey("sup_no") && !(string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                string supplyNo = conditions["sup_no"].ToObject<string>().Trim();
                // A supplier written as [code]rest is cut to the text between the leading [ and
                // the first ], e.g. [S01]abc gives S01. It is sent without %, so LIKE matches it
                // exactly. Any other value is a prefix match.
                if (supplyNo.IndexOf('[') == 0 && supplyNo.Contains('[') && supplyNo.Contains(']'))
                {
                    supplyNo = supplyNo.Substring(1, supplyNo.IndexOf(']') - 1);
                    paramList.Add(new SqlParameter("@sup_no", supplyNo));
                }
                else
                {
                    paramList.Add(new SqlParameter("@sup_no", supplyNo + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !(string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_way") && !(string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }

        protected override void HandleExportDatas(List<RptSaleSummaryClassDTO> lst)
        {
            base.HandleExportDatas(lst);
            // Sum skips null amounts, so rows of 30, 70 and null total 100 and get shares 0.3, 0.7
            // and null. A zero total sets every share to 0.
            decimal? totalAmt = lst.Sum(c => c.so_amt);
            foreach (RptSaleSummaryClassDTO item in lst)
            {
                item.sale_rate = totalAmt == 0 ? 0 : item.so_amt / totalAmt;
            }
        }


        /// <summary>
        /// Reports whether t_bd_supcust_info holds any row with this number and flag; a null
        /// argument is sent as an empty string.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository repository = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> a = repository.Database.SqlQuery<EVMETOR.ESHOP5.Entity.t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (a.Count == 0) return false;
            return true;
        }

        /// <summary>
        /// Maps formatSaleRate, the formatter name that the grid column control gives sale_rate, to
        /// 0.00%, so 0.3 exports as 30.00%. An entry already under that key is left as it is.
        /// </summary>
        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            base.HandleExcelColumnStyleDic(dic);
            if (!dic.Keys.Contains("formatSaleRate"))
            {
                dic.Add("formatSaleRate", "0.00%");
            }
        }
    }
}
