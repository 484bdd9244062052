/*
 * Builds a sales profit report whose rows come from the row query of
 * RptProfitAnalysisTotalClassNoGroupAppService and are then subtotalled per store through the
 * group-report base class. The base class drives the flow. It takes the row SQL from GetSqlString
 * and binds the parameters that GetParams builds from the same conditions dictionary. It then
 * groups on the fields from GetGroupByFields and totals columns with the expressions from
 * GetSumSqlString and GetSumDictionary. Filter values arrive as JSON tokens, and a blank or
 * missing value adds no parameter, so each filter is present only when the caller filled it in.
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
    ///销售利润分析表（按客户+分类）
    /// </summary>
    public class RptProfitAnalysisTotalClassAppService : BaseGroupReportAppService<RptProfitAnalysisTotalClassDTO>
    {
        /// <summary>
        /// 获取合计语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Quantities and amounts are summed directly, but profit_rate is recomputed from the
            // summed profit and sales rather than by adding row rates. For example, profit 30 on
            // sales 120 gives 0.25, and a zero sales total yields 0 instead of a divide-by-zero
            // error.
            string sql = @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";

            return sql;
        }

        /// <summary>
        /// Per-column totals mirror GetSumSqlString: four plain sums, plus profit_rate marked
        /// SumType.Value with an iif expression that applies the same zero-sales guard to the
        /// summed amounts.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
            {
                { "so_qty", new SumExpression("SUM(so_qty)") },
                { "so_amt", new SumExpression("SUM(so_amt)") },
                { "avg_cost_amt", new SumExpression("SUM(avg_cost_amt)") },
                { "avg_profit_amt", new SumExpression("SUM(avg_profit_amt)") },
                { "profit_rate", new SumExpression(SumType.Value, "iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))") },
            };
        }

        /// <summary>
        /// 行查询：与不分组的同名报表（RptProfitAnalysisTotalClassNoGroup）相同，在其上按门店小计
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A fresh NoGroup service instance supplies the row SQL, so both reports build their
            // rows from one definition.
            return new RptProfitAnalysisTotalClassNoGroupAppService().RowSql(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        /// <summary>
        /// 获取条件设置
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every filter below follows one rule: a missing key, a null token or a value that is
            // empty after trimming adds no parameter, and every added value is trimmed.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // 行查询按日期取数，日期参数同不分组的同名报表
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // Dates are bound as the trimmed strings, without being parsed here.
                sqlParams.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // A trailing % wildcard turns the code into a prefix pattern: "01" becomes "01%",
                // which in a LIKE comparison matches 01, 0101, 0102 and so on. Store class, item
                // and item class below work the same way.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品条码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // 货品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // The brand_one_level_6bit system value, defaulting to "0", decides whether the
                // brand filter is an exact value or a prefix pattern.
                var vs = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (vs == "1")
                {
                    // Setting "1" binds the brand exactly as typed, with no wildcard.
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    // Any other setting, including the default, appends % as the other code
                    // filters do.
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //经营方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // "ALL" means no filter, so like a blank value it adds no @sale_way parameter; any
                // other value is bound exactly.
                sqlParams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            //季度年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                // year_no is matched by prefix, while season_id below is bound exactly.
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季度季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            // The list is empty when no condition is set.
            return sqlParams;
        }


        protected override List<string> GetGroupByFields()
        {
            // Subtotals are formed per branch_no, giving one subtotal per store.
            return new List<string>() { "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            // Returns an empty list, so no order-by fields are added here.
            var orderByFields = new List<string>();

            return orderByFields;
        }

        protected override string GetDefaultSort()
        {
            // By default, rows are sorted by store code.
            return "branch_no";
        }

        /// <summary>
        /// 门店级表的子查询
        /// </summary>
        /// <returns></returns>
        private string GetBranchSql()
        {
            // The inner query aggregates daily sales per store, two-character item class prefix
            // and sale way, with a null item_sup_flag treated as 'A'. The outer query adds
            // profit_rate per row. Cost comes from t_da_jxc_daysum, matched on item, date and the
            // first four characters of the store code. For example, a sale of 10 with return 2,
            // gift 1, cost 5, sale amount 100 and return amount 20 gives so_qty 9, so_amt 80,
            // avg_cost_amt 45, avg_profit_amt 35 and rate 0.4375. Rows whose three quantities are
            // all zero are dropped by the join.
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
            // The text still contains the {0} slot between the joins and GROUP BY, so it must be
            // formatted before it is run.
            return sql;
        }

    }
}
