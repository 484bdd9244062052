/*
 * Supplies the SQL pieces a base report service uses for a profit report with one row per store
 * and sale-way label: a totals expression, filter parameters, a sort column and the row query.
 * GetSqlString chooses between two row queries by the wh_flag condition and fills the query's {0}
 * slot with a clause from RptProfitAnalysisBranchNoGroupAppService.ProfitWhere. GetParams turns
 * the same condition dictionary into SqlParameter values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisBranchAppService : BaseReportAppService<RptProfitAnalysisBranchDTO>
    {
        /// <summary>
        /// The totals row recomputes profit_rate from the summed columns instead of adding row
        /// rates: rows with amount 100, profit 20 and amount 300, profit 30 give 50 / 400 = 0.125.
        /// A zero amount total gives 0 rather than a division error.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        /// <summary>
        /// A parameter is added only for a key whose trimmed value is non-blank. Most values are
        /// trimmed and given a trailing % wildcard, so " 01 " becomes "01%"; sale_way and season_id
        /// keep the exact trimmed text.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            // A key that is present but holds a JSON null makes ToObject<string>() return
            // null, which the checks below treat as blank.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // Only a setting value of "1" passes the brand as an exact value; any other value
                // gets the trailing %.
                var BRAND_ONE_LEVEL_6BIT = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (BRAND_ONE_LEVEL_6BIT == "1")
                {
                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                list.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            // The check runs after trimming and is case-sensitive: "ALL" adds no parameter, the
            // same as a blank sale_way, but "all" is passed on as a value.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                list.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return list;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 行查询：同不分组的同名报表（RptProfitAnalysisBranchNoGroup），wh_flag 为 1 时为仓店共享报表（GetBranchSql）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only the exact string "1" selects GetBranchSql; a missing key, JSON null or any
            // other value selects PosSql from the no-group service.
            string sql = conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1"
                ? GetBranchSql() : new RptProfitAnalysisBranchNoGroupAppService().PosSql;
            // ProfitWhere gets "f" as its alias argument, which in GetBranchSql is the
            // t_bd_branch_area join. Because string.Format fills {0}, the query text must contain
            // no other braces.
            return string.Format(sql, new RptProfitAnalysisBranchNoGroupAppService().ProfitWhere(conditions, "f", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// Net quantity is sale - return + gift, amount is sale minus return amounts, cost is net
        /// quantity times cost price and profit is amount minus cost. For example, sale 10, return
        /// 2, gift 1, amounts 100 and 20 and price 5 give quantity 9, amount 80, cost 45, profit 35
        /// and rate 0.4375.
        /// </summary>
        private string GetBranchSql()
        {
            // Cost price comes from t_da_jxc_daysum for the same item and date, matched on the
            // first four characters of the store code. All joins are inner, so a daily row lacking
            // any joined record is dropped. A null item_sup_flag counts as A, and the CASE is
            // repeated in GROUP BY so rows group by its label.
            string sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,  
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS so_qty,
                    SUM(a.sale_amt - a.ret_amt) AS so_amt,
                    SUM(( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_cost_amt,
                    SUM(a.sale_amt - a.ret_amt - ( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_profit_amt
          FROM      t_rm_daysum a
                    INNER JOIN t_da_jxc_daysum x ON a.item_no = x.item_no AND a.oper_date = x.oper_date AND LEFT(a.branch_no, 4) = x.branch_no
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no      
                    INNER JOIN t_bd_branch_area f on f.branch_clsno = e.branch_clsno               
          {0}
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";
            return sql;
        }
    }
}
