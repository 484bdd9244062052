/*
 * Defines a profit report with one row per store, brand and sale-way label. It builds on a
 * grouping base class that takes its totals from GetSumDictionary, branch_no as its only grouping
 * field and an empty list of order fields. GetBranchSql holds the row query with a {0} slot for a
 * filter clause.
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
    public partial class RptProfitAnalysisBrandAppService : BaseGroupReportAppService<RptProfitAnalysisBrandDTO>
    {
        /// <summary>
        /// Sums the same columns that GetBranchSql returns; profit_rate uses a CASE so a zero
        /// amount total gives 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        /// <summary>
        /// profit_rate is a Custom expression, so the total rate is summed profit over summed
        /// amount, with iif giving 0 when the amount sum is 0. Adding row rates instead would
        /// overstate it: rates of 0.2 and 0.1 would total 0.3.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"so_qty",  new SumExpression("SUM(so_qty)") }, 
                {"so_amt", new SumExpression("SUM(so_amt)") },
                {"avg_cost_amt", new SumExpression("SUM(avg_cost_amt)") },
                {"avg_profit_amt", new SumExpression("SUM(avg_profit_amt)") },
                {"profit_rate", new SumExpression(SumType.Custom, @"iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))") }
            };
        }

        protected override List<string> GetGroupByFields()
        {
            return new List<string>()
            {
                "branch_no"
            };
        }

        protected override List<string> GetOrderByFields()
        {
            List<string> list = new List<string>();
            return list;
        }

        /// <summary>
        /// Uses the same quantity, cost and profit formulas as the per-store query, adding brand
        /// code and name to the select and the GROUP BY. The extra condition on the t_bd_item_info
        /// join drops daily rows whose sale, return and gift quantities are all zero, so entries
        /// that carry only amounts never reach the totals.
        /// </summary>
        private string GetBranchSql()
        {
            string sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_brand,t.item_brandname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_brand AS item_brand ,
                    d.item_brandname AS item_brandname ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS so_qty,
                    SUM(a.sale_amt - a.ret_amt) AS so_amt,
                    SUM(( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_cost_amt,
                    SUM(a.sale_amt - a.ret_amt - ( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_profit_amt
          FROM      t_rm_daysum a
                    INNER JOIN t_da_jxc_daysum x ON a.item_no = x.item_no AND a.oper_date = x.oper_date AND LEFT(a.branch_no, 4) = x.branch_no
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.sale_qty <> 0 OR a.ret_qty <> 0 OR a.giv_qty <> 0 )
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no  
                    INNER JOIN t_bd_branch_area f on f.branch_clsno = e.branch_clsno                             
          {0}
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,
                    b.item_brand ,
                    d.item_brandname ,       
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";
            return sql;
        }

    }
}
