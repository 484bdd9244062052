/*
 * Supplies the SQL pieces for a profit report that is grouped by store and by item class, with no
 * group totals. GetSumSqlString gives the aggregate select list for a summary row, and
 * GetDefaultSort gives the fallback sort column. GetBranchSql returns a query template with a {0}
 * slot for a filter clause.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 按门店商品类别统计应用服务接口实现类；非分组统计；
    /// </summary>
    public partial class RptProfitAnalysisClassNoGroupAppService : Core.BaseReportAppService<RptProfitAnalysisClassDTO>
    {
        /// <summary>
        /// The profit rate is computed from the summed totals, not as an average of each row's
        /// rate. It is 0 when total sales is 0. For example, a total profit of 30 on total sales of
        /// 120 gives 0.25.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        /// <summary>
        /// Rows are ordered by store number unless the caller asks for another column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// The inner query nets each day's sales per area, store, six-character class prefix and
        /// sale-way label. Quantity is sale − return + given, and amount is sale − return. Cost is
        /// that quantity times the day's cost price, matched on the first four characters of the
        /// store number. For example, sale 10, return 2, given 1 gives quantity 9; at cost price 5
        /// and amounts 100 − 20, cost is 45 and profit is 35. Only items with a class code of at
        /// least six characters and some movement are kept. A null supply flag counts as 'A'.
        /// </summary>
        private string GetBranchSql()
        {
            string branchSql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    LEFT(b.item_clsno,6) AS item_clsno,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,6)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS so_qty,
                    SUM(a.sale_amt - a.ret_amt) AS so_amt,
                    SUM(( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_cost_amt,
                    SUM(a.sale_amt - a.ret_amt - ( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_profit_amt                
          FROM      t_rm_daysum a
                    INNER JOIN t_da_jxc_daysum x ON a.item_no = x.item_no AND a.oper_date = x.oper_date AND LEFT(a.branch_no, 4) = x.branch_no
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.sale_qty <> 0 OR a.ret_qty <> 0 OR a.giv_qty <> 0 )
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno and LEN(c.item_clsno)>=6  
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no    
                    INNER JOIN t_bd_branch_area f on f.branch_clsno = e.branch_clsno                            
          {0}
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    LEFT(b.item_clsno,6),      
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";
            return branchSql;
        }
        
    }
}
