/*
 * Builds the per-item sales summary report by turning request conditions into one grouped SQL
 * query over daily ledger rows, plus the matching SQL parameters. GetSqlString joins items and
 * branches, fills three filter slots with permission fragments and optional LIKE filters, and
 * returns the finished text. GetParams must add a parameter for every filter GetSqlString adds,
 * because both methods test the same condition keys the same way. GetSumSqlString and
 * GetDefaultSort give the totals row expression and the default sort column. checkSupplyNo looks a
 * supplier up on its own, outside the report query.
 */
using System;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售汇总(按货号统计)
    /// </summary>
    public class RptSaleSummaryItemAppService : BaseReportAppService<RptSaleSummaryItemDTO>
    {
        /// <summary>
        /// Returns the full report SQL. Permission and filter fragments all begin with " AND", so
        /// each one extends the join condition or the WHERE clause it is placed into.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Quantity is so_qty plus pos_qty minus pos_ret_qty plus pos_send_qty. Amount leaves
            // pos_send out, and profit adds kb_amt2. avg_rate returns 0 when the group's amount is
            // 0, which avoids division by zero. The untaxed columns divide each row by 1 plus
            // sale_tax, so 113 at tax 0.13 gives 100. The inner WHERE drops rows with no movement
            // at all. The outer filter drops groups whose four totals are all zero.
            string sql = @"select * from (
                        SELECT A.item_no,B.item_name,B.unit_no,B.item_size,item_picture=max(B.item_picture),
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(b.sale_tax,0))) as not_tax_amt,
                             sum(A.avg_cost_amt/(1+isnull(b.sale_tax,0))) as not_tax_cost_amt
                             ,isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A 
	                         inner join t_bd_item_info  B on   A.item_no = B.item_no {0} 
                             inner join t_bd_branch_info C on A.branch_no = C.branch_no {1} 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {2} 
                               and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(a.pos_ret_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                        GROUP BY A.item_no,B.item_name,B.unit_no,B.item_size) AA where  (so_qty<>0 or so_amt<>0 or avg_cost_amt<>0 or avg_profit_amt<>0 )";

            // The three builders fill {0} (item join), {1} (branch join) and {2} (WHERE) in that
            // order. An unused builder stays empty.
            StringBuilder sqlWhere1 = new StringBuilder();
            StringBuilder sqlWhere2 = new StringBuilder();
            StringBuilder sqlWhere3 = new StringBuilder();

            //商品分类授权
            string grantByClass = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Item class permission, filtered on alias B.
            sqlWhere1.Append(grantByClass);
            //商品品牌授权
            string grantByBrand = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlWhere1.Append(grantByBrand);


            // Uses @item_clsno, which GetParams sends with a trailing "%", so this is a prefix
            // match.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].Value<string>().Trim()))
            {
                sqlWhere1.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].Value<string>().Trim()))
            {
                sqlWhere1.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].Value<string>().Trim()))
            {
                sqlWhere1.Append(" AND B.item_no like @item_no");
            }

            //门店授权开始
            string grantByBranch = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Branch permission on alias C, followed by optional branch area and branch number
            // prefix filters.
            sqlWhere2.Append(grantByBranch);
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].Value<string>().Trim()))
            {
                sqlWhere2.Append(" AND C.branch_clsno like @branch_area ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].Value<string>().Trim()))
            {
                sqlWhere2.Append(" AND C.branch_no like @branch_no");
            }
            //门店授权结束
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].Value<string>().Trim()))
            {
                // @sup_no can be an exact value or a prefix, depending on how GetParams parsed it.
                sqlWhere3.Append(" AND A.main_sup like @sup_no ");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].Value<string>().Trim()))
            {
                sqlWhere3.Append(" AND A.item_sup_flag like @sale_way ");
            }

            // string.Format calls ToString on each builder, so an empty builder leaves its slot
            // blank.
            string sqlString = string.Format(sql, sqlWhere1, sqlWhere2, sqlWhere3);
            return sqlString;
        }


        /// <summary>
        /// Totals are taken over the grouped rows, and avg_rate is recomputed as a ratio of sums
        /// rather than a sum of ratios. Profits 10 and 30 on amounts 100 and 100 give 40/200 = 0.2.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // These defaults apply when no dates are given, which leaves the date range
            // effectively open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].Value<string>().Trim()))
            {
                // A value that converts to null keeps the default date.
                DateTime? tBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tBeginDate.HasValue)
                {
                    beginDate = tBeginDate.Value;
                }
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].Value<string>().Trim()))
            {
                DateTime? tEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tEndDate.HasValue)
                {
                    // For an end date of today or later, the caller's time becomes the cutoff when
                    // it is given. Otherwise the end date is pushed to the last second of its day.
                    if (DateTime.Compare(tEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)//大于等于当前日期，取开始时间
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // A midnight end date becomes 23:59:59 of that day, so the whole day falls
                        // inside BETWEEN.
                        endDate = tEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].Value<string>().Trim()))
            {
                string sup_no = conditions["sup_no"].Value<string>().Trim();
                // A value in the form "[S01]name" becomes the exact code "S01": IndexOf(']') is 4,
                // so Substring(1, 3) is taken. No "%" is added, so LIKE matches that code only.
                // Any other value is sent as a prefix.
                if (sup_no.IndexOf('[') == 0 && sup_no.Contains('[') && sup_no.Contains(']'))
                {
                    sup_no = sup_no.Substring(1, sup_no.IndexOf(']') - 1);
                    paramList.Add(new SqlParameter("@sup_no", sup_no));
                }
                else
                {
                    paramList.Add(new SqlParameter("@sup_no", sup_no + "%"));
                }
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].Value<string>().Trim() + "%"));
            }
            return paramList;
        }

        /// <summary>
        /// Returns true when at least one t_bd_supcust_info row matches both number and flag. A
        /// null argument is sent as an empty string.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository supcust_infoRepository = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> supplyList = supcust_infoRepository.Database.SqlQuery<EVMETOR.ESHOP5.Entity.t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (supplyList.Count == 0)
            {
                return false;//提示供应商编码不存在或不符要求
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// 销售汇总(按货号统计) DTO
    /// </summary>
    public class RptSaleSummaryItemDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names match the column aliases of the report SELECT.
        /// </summary>
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_rate { get; set; }

        public decimal? not_tax_amt { get; set; }
        public decimal? not_tax_cost_amt { get; set; }

    }

}
