/*
 * Produces SQL text for a profit report broken down by branch area, branch and the first four
 * characters of the item class code, with each row's sale way turned into a label. GetBranchSql
 * yields an inner aggregate per group, wrapped by an outer select that adds a per-row profit rate.
 * GetSumSqlString gives the total-row expressions over the same column aliases. The {0} slot in
 * the query is left for the filter clause, so the text must be formatted before it is run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptProfitAnalysisMidClassNoGroupAppService : BaseReportAppService<RptProfitAnalysisClassDTO>
    {
        protected override string GetSumSqlString()
        {
            // The total rate is recomputed from the summed amounts rather than by adding row
            // rates, and the CASE returns 0 when total sales are zero; e.g. profit 50 on sales 200
            // gives 0.25.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Quantity is sale minus return plus gift, so 10 sold, 2 returned and 1 given count as 9,
        /// and cost is that quantity times the day's cost price, while the amount leaves gifts out.
        /// Cost comes from the daily row of the four-character branch prefix, class codes shorter
        /// than four characters are dropped, and lines with all three quantities zero are excluded.
        /// A null supply flag counts as 'A', and the CASE is repeated in GROUP BY because SQL
        /// Server cannot group on a select alias.
        /// </summary>
        private string GetBranchSql()
        {
            string strSql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    LEFT(b.item_clsno,4) AS item_clsno ,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,4)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS so_qty,
                    SUM(a.sale_amt - a.ret_amt) AS so_amt,
                    SUM(( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_cost_amt,
                    SUM(a.sale_amt - a.ret_amt - ( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_profit_amt
          FROM      t_rm_daysum a
                    INNER JOIN t_da_jxc_daysum x ON a.item_no = x.item_no AND a.oper_date = x.oper_date AND LEFT(a.branch_no, 4) = x.branch_no
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.sale_qty <> 0 OR a.ret_qty <> 0 OR a.giv_qty <> 0 )
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno and LEN(c.item_clsno)>=4  
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no    
                    INNER JOIN t_bd_branch_area f on f.branch_clsno = e.branch_clsno                            
          {0}
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    LEFT(b.item_clsno,4),     
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";

            return strSql;
        }
    }
}
