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
    /// <summary>
    /// Gross profit by store and supply mode: quantity, net sales, cost at the daily cost price,
    /// profit and margin.
    /// </summary>
    public class RptProfitAnalysisBranchNoGroupAppService : BaseReportAppService<RptProfitAnalysisBranchDTO>
    {
        protected override string GetSumSqlString()
        {
            // The margin of the total is recomputed as total profit over total sales, not an
            // average of row margins; zero sales give zero to avoid division by zero. For example,
            // 30 over 100 and 10 over 300 total 40/400 = 0.10, not the mean 0.20.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When the system setting is "1", the brand is matched exactly; otherwise as a
                // prefix, so a first-level brand code also takes in its sub-brands.
                var BrandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");//品牌一级分类
                if (BrandOneLevel=="1")
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() ));
                }
                else
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
                
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            // "ALL" means no supply mode filter, so no parameter is added for it.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim()!="ALL")
            {
                paras.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            
            return paras;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        private string GetBranchSql()
        {
            // Net quantity counts gifted items as going out, sales minus returns plus gifts; cost
            // is that quantity times the daily cost price, and profit is net sales minus that
            // cost. For example, 10 sold, 2 returned and 1 gifted at cost 5 gives 9 units and a
            // cost of 45.
            string sqlBranch = @"SELECT t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_sup_flag as sale_way,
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
                    b.item_sup_flag                   
        ) t   ";
            return sqlBranch;
        }
    }

}
