/*
 * Supplies two grouped gross-profit report services that plug into BaseGroupReportAppService by
 * overriding its hooks. The mid-class service only clears extra ordering. The class-sale service
 * borrows its row query from RptProfitAnalysisClassSaleNoGroupAppService.RowSql and builds SQL
 * parameters from the request conditions. It subtotals rows by big class, then middle class, using
 * the sum SQL and sum dictionary. A private builder holds a standalone row query that derives
 * class levels from item_clsno prefixes and computes cost and profit from daily sales joined to
 * daily cost prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    #region by 类别
    /// <summary>
    /// 销售毛利分析 by 中类别
    /// </summary>
    public partial class RptProfitAnalysisMidClassAppService : BaseGroupReportAppService<RptProfitAnalysisClassDTO>
    {
        #region 各服务需实现函数和变量属性

        /// <summary>
        /// No extra ordering fields; rows are sorted by GetDefaultSort alone.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            var list = new List<string>();
            return list;
        }
        #endregion
    }
    #endregion
    /// <summary>
    /// 销售毛利分析 by 大中类销售属性 分组
    /// </summary>
    public class RptProfitAnalysisClassSaleAppService : BaseGroupReportAppService<RptProfitAnalysisClassSaleDTO>
    {
        #region 各服务需实现函数和变量属性
        protected override string GetSumSqlString()
        {
            // profit_rate is a ratio of sums, not a sum of per-row rates: rows with profit 30 on
            // amount 100 and 0 on amount 20 give 30/120 = 0.25. The CASE returns 0 instead of
            // dividing when the summed amount is 0.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(pos_ret_qty) AS pos_ret_qty,SUM(pos_ret_amt) AS pos_ret_amt,SUM(pos_send_qty) AS pos_send_qty,SUM(pos_send_amt) AS pos_send_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }
        /// <summary>
        /// Every numeric column sums directly except profit_rate, which has to be rebuilt from the
        /// summed profit and amount.
        /// </summary>
        protected override Dictionary<string, Core.SumExpression> GetSumDictionary()
        {
            // SumType.Expression marks profit_rate as a formula over other sums rather than a
            // plain SUM. Like the CASE in GetSumSqlString, its iif gives 0 when SUM(so_amt) is 0.
            return new Dictionary<string, Core.SumExpression>()
            {
                //除去 central_distribute,zero_cost_qty,zero_cost_amt
                {"so_qty",new Core.SumExpression("SUM(so_qty)")},
                {"so_amt",new Core.SumExpression("SUM(so_amt)")},
                {"pos_ret_qty",new Core.SumExpression("SUM(pos_ret_qty)")},
                {"pos_ret_amt",new Core.SumExpression("SUM(pos_ret_amt)")},
                {"pos_send_qty",new Core.SumExpression("SUM(pos_send_qty)")},
                {"pos_send_amt",new Core.SumExpression("SUM(pos_send_amt)")},
                {"avg_cost_amt",new Core.SumExpression("SUM(avg_cost_amt)")},
                {"avg_profit_amt",new Core.SumExpression("SUM(avg_profit_amt)")},
                {"profit_rate",new Core.SumExpression(Core.SumType.Expression,"iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))")},
            };
        }

        /// <summary>
        /// 行查询：与不分组的同名报表（RptProfitAnalysisClassSaleNoGroup）相同，在其上按大类、中类小计
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A fresh no-group service is created on each call and all login context is passed
            // through unchanged, so any change to that report's row SQL also changes the rows
            // subtotalled here.
            return new RptProfitAnalysisClassSaleNoGroupAppService().RowSql(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each filter becomes a parameter only when its key exists and its trimmed value is
            // non-empty. A JSON null yields null from ToObject<string>, and the ?. then makes
            // IsNullOrEmpty true.
            List<SqlParameter> pars = new List<SqlParameter>();
            // 行查询按日期取数，日期参数同不分组的同名报表
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // Dates are sent as trimmed strings, not parsed here, so any conversion happens on
                // the database side.
                pars.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                pars.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            // Appending % turns the value into a prefix pattern: branch_no "01" is sent as "01%".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                //模糊
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                //模糊
                pars.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                //模糊
                pars.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                //模糊
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // The brand_one_level_6bit system setting defaults to "0" when unset. Only the
                // value "1" sends the brand for exact matching; anything else sends it with a
                // trailing % like the other fuzzy filters.
                string brand_is_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_is_6bit == "1")
                {
                    pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                //模糊
                pars.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            // "ALL" adds no parameter, exactly as a blank value does, so no sale-way filter value
            // is supplied.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim())
                && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                pars.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                //模糊
                pars.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // season_id gets no trailing %, unlike year_no above, so it is passed for exact
                // matching.
                pars.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // The list is empty when no condition is set.
            return pars;
        }

        /// <summary>
        /// The order matters: item_bigclsno is the outer level and item_midclsno the inner one.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // Groups nest big class, then middle class, so each group gets its own totals from
            // GetSumDictionary.
            return new List<string>() { "item_bigclsno", "item_midclsno" };
        }

        protected override List<string> GetOrderByFields()
        {
            // An empty list adds no ordering fields beyond GetDefaultSort.
            var list = new List<string>();
            return list;
        }
        protected override string GetDefaultSort()
        {
            // Uses the same column order as GetGroupByFields.
            return "item_bigclsno,item_midclsno";
        }
        #endregion
        /// <summary>
        /// 主sql
        /// </summary>
        /// <returns></returns>
        private string GetBranchSql()
        {
            // Class levels come from item_clsno prefixes of 2, 4 and 6 characters, and the LEN
            // checks give '' for a level the code is too short for: "0102" yields big "01", mid
            // "0102" and an empty small class. A null item_sup_flag is treated as 'A'. Gifts count
            // in so_qty but not in so_amt. Cost uses x.cost_price, matched on item, date and the
            // first four characters of the branch number. For example, sale 10, return 2 and gift
            // 1 at cost 5, with sale amount 100 and return amount 20, give so_qty 9, so_amt 80,
            // avg_cost_amt 45, avg_profit_amt 35 and profit_rate 0.4375. Rows with all three
            // quantities zero are dropped by the item join.
            string sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_bigclsno,t.item_bigclsname, t.item_midclsno,t.item_midclsname,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,pos_ret_qty,pos_ret_amt,pos_send_qty,pos_send_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    item_bigclsno = CASE WHEN LEN(LEFT(b.item_clsno,2)) = 2 THEN  LEFT(b.item_clsno,2) ELSE '' END ,
                    item_bigclsname = CASE WHEN LEN(LEFT(b.item_clsno,2)) = 2 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,2)) ELSE '' END,  
                    item_midclsno = CASE WHEN LEN(LEFT(b.item_clsno,4)) = 4 THEN  LEFT(b.item_clsno,4) ELSE '' END  ,
                    item_midclsname = CASE WHEN LEN(LEFT(b.item_clsno,4)) = 4 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,4)) ELSE '' END,  					
                    item_clsno = CASE WHEN LEN(LEFT(b.item_clsno,6)) = 6 THEN  LEFT(b.item_clsno,6) ELSE '' END ,
                    item_clsname = CASE WHEN LEN(LEFT(b.item_clsno,6)) = 6 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,6)) ELSE '' END ,               
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS so_qty ,
                    SUM(a.sale_amt - a.ret_amt) AS so_amt ,
                    isnull(sum(a.ret_qty),0) as pos_ret_qty,   
                    isnull(sum(a.ret_amt),0) as pos_ret_amt,                      
                    isnull(sum(a.giv_qty),0) as pos_send_qty,
                    isnull(sum(a.giv_amt),0) as pos_send_amt,
                    SUM(( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_cost_amt ,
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
                    b.item_clsno ,
                    c.item_clsname ,       
                    b.item_sup_flag          
        ) t   ";
            // The text keeps its {0} placeholder between the joins and GROUP BY, where a WHERE
            // clause can be formatted in.
            return sql;
        }
    }
}
