/*
 * Holds the ungrouped form of the store and item-class sales profit report, built on the plain
 * report base class rather than the group one. Its RowSql method is called by
 * RptProfitAnalysisTotalClassAppService to supply that report's rows, so any change to the row
 * definition affects both reports. Both reports also share the total expression and the row SQL
 * text shown here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.BLL;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    ///销售利润分析表（按客户+分类）-复制接口，提供给门店端 查询汇总   年销售目标达成率预警表
    /// </summary>
    public partial class RptProfitAnalysisTotalClassNoGroupAppService : BaseReportAppService<RptProfitAnalysisTotalClassDTO>
    {
        /// <summary>
        /// 获取合计语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Grand totals sum each column and recompute profit_rate as summed profit over summed
            // sales. For example, 35 over 80 gives 0.4375, and the result is 0 when sales total
            // zero; the grouped report uses the same text.
            string sql = @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";

            return sql;
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by store code unless the caller sorts otherwise.
            return "branch_no";
        }

        /// <summary>
        /// 门店级表的子查询
        /// </summary>
        /// <returns></returns>
        private string GetBranchSql()
        {
            // Same row SQL as the grouped report. Rows are grouped per store, two-character item
            // class and sale way. Net quantity is sale minus return plus gift, and net amount is
            // sale minus return. Cost is net quantity times the day's cost_price for the item
            // under the four-character store prefix, and profit is net amount minus that cost.
            string sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    LEFT(b.item_clsno,2) AS item_clsno ,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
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
                    LEFT(b.item_clsno,2),
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t  ";
            // The {0} slot must be filled by string formatting before the query is executed.
            return sql;
        }

    }
}
