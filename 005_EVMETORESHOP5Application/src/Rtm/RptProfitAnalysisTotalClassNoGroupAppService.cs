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
    public class RptProfitAnalysisTotalClassNoGroupAppService : BaseReportAppService<RptProfitAnalysisTotalClassDTO>
    {
        /// <summary>
        /// 获取合计语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Profit rate comes from the total profit divided by total sales. For example, 50 /
            // 500 = 0.1. When sales are zero it yields 0 instead of dividing by zero.
            string sql = @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";

            return sql;
        }

        /// <summary>
        /// 获取条件设置
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Only conditions that are present and not blank after trimming add a parameter. Most
            // values get a trailing % for prefix matching.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品条码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // 货品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When the setting brand_one_level_6bit is "1", the brand is matched exactly. When
                // it is unset it defaults to "0", which means prefix matching.
                var vs = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (vs == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
              
            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //经营方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                sqlParams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            //季度年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季度季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The season uses an exact match with no % appended.
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return sqlParams;
        }
        /// <summary>
        /// This class inherits BaseReportAppService rather than the grouping base, so it defines no
        /// group-by fields or sum dictionary.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 门店级表的子查询
        /// </summary>
        /// <returns></returns>
        private string GetBranchSql()
        {
            // Quantity is sales minus returns plus giveaways. Cost is priced from the daily cost
            // table joined on a four-character branch prefix. Item classes are rolled up to their
            // first two characters. {0} receives the filter clause.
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
                    b.item_sup_flag
        ) t  ";
            return sql;
        }

    }
}
