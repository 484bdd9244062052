/*
 * Supplies the SQL pieces for the profit analysis report broken down by branch area, branch, brand
 * and sale-way label. GetBranchSql uses the same daily-summary-to-cost join and the same net
 * quantity, amount, cost and profit formulas as the branch-grouped report. It adds b.item_brand
 * and d.item_brandname to both the select list and GROUP BY, and {0} takes the condition text
 * before the grouping. GetSumSqlString recomputes profit_rate from the summed profit and sales.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ComponentModel.Composition;
using EVMETOR.ESHOP5.Domain.Rtm;
using EVMETOR.ESHOP5.Domain.Core;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptProfitAnalysisBrandNoGroupAppService : BaseReportAppService<RptProfitAnalysisBrandDTO>
    {
        /// <summary>
        /// The totals rate is summed profit over summed sales, and 0 when sales sum to 0, rather
        /// than an average of the per-row rates.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Grouping by brand splits each branch's figures into one row per brand and sale-way
        /// label. Because brand comes through an inner join with t_bd_item_brand, items whose brand
        /// is not listed there are left out. If this text is passed to ToPosSql, its replacements
        /// match only while these fragments stay spelled exactly as they are.
        /// </summary>
        private string GetBranchSql()
        {
            string sqlBranch = @"SELECT  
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
          GROUP BY  
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,         
                    b.item_brand ,
                    d.item_brandname ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";
            return sqlBranch;
        }
    }

}
