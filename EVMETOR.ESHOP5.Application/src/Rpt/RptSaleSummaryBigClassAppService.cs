/*
 * Builds the query, parameters and export adjustments for a sales summary grouped by the first two
 * characters of the item class code, by overriding BaseReportAppService's hooks. GetSqlString
 * fills three placeholders in a query over the daily sums table joined to items and branches: one
 * for item filters, one for branch filters and one for other filters. GetParams supplies the
 * matching @ parameters, so each optional filter must be added in both methods under the same
 * condition, or the SQL references an undeclared variable. GetSumSqlString gives the totals
 * expression, and HandleExportDatas adds each row's share of total sales after the rows are
 * loaded.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Its DTO's property names match the query's column aliases, except sale_rate, which
    /// HandleExportDatas computes after loading.
    /// </summary>
    public class RptSaleSummaryBigClassAppService : BaseReportAppService<RptSaleSummaryBigClassDTO>
    {
        /// <summary>
        /// Placeholder {0} extends the item join with grants and item filters, {1} extends the
        /// branch join with grants and branch filters, and {2} adds supplier and sale-way
        /// conditions to the WHERE clause; the filter fragments appended here start with AND, so an
        /// empty builder leaves its join or WHERE unchanged.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Class codes 0103 and 0105 both roll up to 01. Quantity adds so, POS and POS-send
            // quantities and subtracts POS returns; amount does the same without sends. avg_rate
            // is profit over that amount, and is 0 when the amount is 0. The untaxed columns
            // divide each row by 1 plus the item's sale_tax, so 113 at 0.13 gives 100. Branches
            // join on the first four characters of the daily row's branch number. The last WHERE
            // clause drops daily rows whose movement fields are all zero or null.
            string sql = @"SELECT left(B.item_clsno,2) as item_clsno,dbo.fn_get_cls_name(left(B.item_clsno,2)) as item_clsname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             isnull(sum((isnull(a.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+b.sale_tax)),0) as not_tax_amt,  --不含税销售金额
                             sum(a.avg_cost_amt/(1+b.sale_tax)) as not_tax_cost_amt,   --不含税成本金额
                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A 
	                         inner join t_bd_item_info  B on   A.item_no = B.item_no {0}
                             inner join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no {1}
                             left join t_bd_item_cls  D on   B.item_clsno = D.item_clsno
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {2}
                              and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(a.pos_ret_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                        GROUP BY left(B.item_clsno,2)";
            // Three builders because each fills a different placeholder; a filter appended to the
            // wrong one lands in a join or WHERE where its table alias may not apply.
            StringBuilder sb = new StringBuilder();
            StringBuilder branchSb = new StringBuilder();
            StringBuilder otherSb = new StringBuilder();
            //品类授权
            string itemClassGrantSql = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The alias passed to the grant helpers must match the alias in the SQL text: B for
            // items here, C for branches below.
            sb.Append(itemClassGrantSql);
            //品牌授权
            string itemBrandGrantSql = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(itemBrandGrantSql);
            //商品信息查询条件
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // GetParams gives @item_clsno a trailing %, making this a prefix match.
                sb.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND B.item_brand like @item_brand ");
            }
            //门店授权
            string branchGrantStr = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            branchSb.Append(branchGrantStr);
            //门店信息查询条件
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                branchSb.Append(" AND C.branch_clsno like @branch_area ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchSb.Append(" AND C.branch_no like @branch_no");
            }
            //其他查询条件
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // @sup_no holds either an exact code or a prefix pattern, depending on how
                // GetParams parsed the input.
                otherSb.Append(" AND A.main_sup like @sup_no ");
            }

            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                otherSb.Append(" AND A.item_sup_flag like @sale_way ");
            }
            string countSql = string.Format(sql, sb, branchSb, otherSb);
            return countSql;
        }

        /// <summary>
        /// avg_rate in the totals row is recomputed from summed profit and amount, not by summing
        /// row rates: rows 10/100 and 30/100 give 40/200 = 0.2, not 0.4.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate";
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramLst = new List<SqlParameter>();
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? btime = conditions["beginDate"].ToObject<DateTime?>();
                if (btime.HasValue)
                {
                    beginTime = btime.Value;
                }
            }
            paramLst.Add(new SqlParameter("@beginDate", beginTime));
            //处理结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? etime = conditions["endDate"].ToObject<DateTime?>();
                if (etime.HasValue)
                {
                    // An end date of today or later uses the supplied time as the cutoff when one
                    // is given; otherwise the end date is stretched to 23:59:59 of that day so the
                    // whole day is included.
                    if (DateTime.Compare(etime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = etime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramLst.Add(new SqlParameter("@endDate", endTime));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramLst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramLst.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string supCode = conditions["sup_no"].ToObject<string>().Trim();
                // Input shaped like [1001]ABC is matched exactly on the text between the leading [
                // and the first ]; anything else becomes a prefix pattern.
                if (supCode.IndexOf('[') == 0 && supCode.Contains('[') && supCode.Contains(']'))
                {
                    // For [1001]ABC, ] is at index 5, so Substring(1, 4) yields 1001 without the
                    // brackets.
                    supCode = supCode.Substring(1, supCode.IndexOf(']') - 1);
                    paramLst.Add(new SqlParameter("@sup_no", supCode));
                }
                else
                {
                    paramLst.Add(new SqlParameter("@sup_no", supCode + "%"));
                }
            }          
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramLst.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramLst.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                paramLst.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            return paramLst;
        }

        protected override void HandleExportDatas(List<RptSaleSummaryBigClassDTO> lst)
        {
            base.HandleExportDatas(lst);
            // Sum over nullable decimals skips nulls, so the total is never null, and an empty
            // list gives 0.
            decimal? totalSaleAmt = lst.Sum(c => c.so_amt);
            foreach (RptSaleSummaryBigClassDTO dto in lst)
            {
                // A row with 30 of a 120 total gets 0.25; a null so_amt gives a null rate, and a
                // zero total gives 0 for every row instead of dividing by zero.
                dto.sale_rate = totalSaleAmt == 0 ? 0 : dto.so_amt / totalSaleAmt;
            }
            
        }

        /// <summary>        
        /// 检查【供应商编码】是否在【供应商资料】表
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <returns></returns>
        private Boolean checkSupplyNo(string supcust_no,string supcust_flag)
        {
            EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository evmetorRepository = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            var sqlString = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // Null arguments are bound as empty strings; a single matching row is enough for true.
            List<t_bd_supcust_info> list = evmetorRepository.Database.SqlQuery<t_bd_supcust_info>(sqlString,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            //如果数量为0则不存在
            if (list.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 处理excel表样式
        /// </summary>
        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // The formatSaleRate style is added only when the base has not registered it, because
            // Dictionary.Add throws on a duplicate key.
            base.HandleExcelColumnStyleDic(dic);
            if (!dic.Keys.Contains("formatSaleRate"))
            {
                dic.Add("formatSaleRate", "0.00%");
            }
        }

    }
}
