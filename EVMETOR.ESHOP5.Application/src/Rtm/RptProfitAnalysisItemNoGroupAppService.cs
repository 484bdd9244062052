/*
 * Builds a per-store, per-item sales profit report by handing the base report service a row query,
 * a totals expression, a parameter list and a default sort. GetSqlString picks the SQL template:
 * GetBranchSql when wh_flag is "1", otherwise PosSql, which is derived from that same SQL. It then
 * fills {0} with the where text built by RptProfitAnalysisBranchNoGroupAppService.ProfitWhere and
 * {1} with SupName's column text. GetParams turns the same condition dictionary into named
 * SqlParameter values. The totals expression sums columns that the row query produces.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 按供应商商品统计应用服务接口实现类；非分组统计；
    /// </summary>
    public class RptProfitAnalysisItemNoGroupAppService : Core.BaseReportAppService<RptProfitAnalysisItemDTO>
    {
        /// <summary>
        /// stock_qty is summed into the totals row as well. As in the row query, the rate is
        /// computed from the totals, and a zero sales total gives 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Because the rate divides the summed profit by the summed sales, it is a weighted
            // figure. For example, rows with profit 30 and 10 on sales of 100 each give 40/200 =
            // 0.2, not the average of the per-row rates.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,sum(stock_qty) as stock_qty, 
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        /// <summary>
        /// The filter rules match the category report: trimmed non-empty values only, prefix "%" on
        /// code filters, exact match for season and for "sale_way" unless it is "ALL", and the
        /// brand mode is set by brand_one_level_6bit.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            // A parameter is added only for a condition that is present and not blank, so the list
            // can be empty and its length depends on the input.
            var result = new List<SqlParameter>();
            // The ?. covers a token whose string value is null: IsNullOrEmpty then sees null, and
            // no parameter is added. A value of only spaces trims to empty and is skipped in the
            // same way.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing % turns the value into a prefix pattern, so " 0012 " is bound as
                // "0012%".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // Only the exact string "1" selects the exact-match form. Any other returned value
                // takes the prefix branch.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_6bit == "1")
                {
                    // Brand "B01" is bound as "B01" here, and as "B01%" in the else branch.
                    result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //销售方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // The value is bound without %. Since the check compares the trimmed text, " ALL "
                // is skipped as well. The check is case-sensitive, so "all" is still bound.
                result.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                // year_no is a prefix match like the code filters, unlike season_id below, which
                // must match exactly.
                result.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Parameters that reach this point are already trimmed, so stray spaces never end up
            // in a bound value.
            return result;
        }

        protected override string GetDefaultSort()
        {
            // branch_no is an output column of the row query, so this sort name matches a selected
            // column.
            return "branch_no";
        }

        /// <summary>
        /// {0} is the filter text and {1} the supplier-name expression, both filled in by the
        /// caller. The inner query sums sales per store and item, in the same way as the category
        /// report. Only items whose main supplier is a supcust_flag 'S' row are kept. Season uses a
        /// left join, so an item without a season stays in with a null season name. Stock is added
        /// in a separate outer step, matching t_im_branch_stock on the first four characters of the
        /// stock store number. Several stock rows therefore add up to one total, and an item with
        /// no stock row gets null. Because the sales figures are grouped before the stock join,
        /// extra stock rows cannot multiply them.
        /// </summary>
        /// <summary>
        /// 前台销售的行查询：仓店共享报表的 SQL（GetBranchSql，t_rm_daysum 连日进销存取成本价）改为日进销存（t_da_jxc_daysum）
        /// 的前台销售列（pos_*）与同一行的成本价，{0} 为条件；分组的同名报表也用它
        /// </summary>
        internal string PosSql
        {
            // The string is rebuilt from GetBranchSql on every read, so any change to that SQL
            // also reaches this variant.
            get { return RptProfitAnalysisBranchNoGroupAppService.ToPosSql(GetBranchSql()); }
        }

        /// <summary>
        /// 行查询：wh_flag 为 1 时为仓店共享报表（GetBranchSql）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A missing wh_flag, or any value other than the string "1", selects PosSql.
            string sql = conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1" ? GetBranchSql() : PosSql;
            // A new RptProfitAnalysisBranchNoGroupAppService is created only to build the where
            // text. "g" is passed because, in the inner query, g is the alias of the
            // t_bd_branch_area join. string.Format fills {0} and {1}, so any other literal brace
            // added to the SQL would have to be doubled.
            return string.Format(sql, new RptProfitAnalysisBranchNoGroupAppService().ProfitWhere(conditions, "g", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo),
                SupName(currentBranchNo));
        }

        /// <summary>
        /// 供应商名称列：总部（0000）或设为供应商可见的门店显示名称，否则为 ****
        /// </summary>
        internal static string SupName(string currentBranchNo)
        {
            // Head office 0000 always gets the real names; any other store gets them only when
            // GetIsSupVisible returns "1". The result is SQL text, either a column reference or a
            // quoted literal, and it is placed into {1} of the row query.
            return currentBranchNo == "0000" || new BranchService().GetIsSupVisible(currentBranchNo) == "1" ? "t.supcust_name" : "'****'";
        }

        private string GetBranchSql()
        {
            // so_qty is sales minus returns plus giveaways, and its cost uses x.cost_price from
            // the daily row with the same item, same date and same first four characters of the
            // store number. Example: sale 10, return 2, giveaway 1 at cost 5 give qty 9 and cost
            // 45. With sale_amt 100 and ret_amt 20, so_amt is 80, profit is 80 - 45 = 35 and the
            // rate is 35/80 = 0.4375. Sales rows whose three quantities are all zero are dropped
            // by the item join. A null item_sup_flag is read as 'A'. Each pro_code column looks up
            // the code name for the largest code in its group.
            string branchSql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_no,t.item_name,t.item_subno,
t.sale_way,t.item_clsno,t.item_clsname,t.item_brand,
t.item_brandname,t.supcust_no,supcust_name={1},t.unit_no,t.item_size,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,t.year_no,t.season_name,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
t.pro_code1,t.pro_code2,t.pro_code3,t.pro_code4,t.pro_code5,t.pro_code6,t.stock_qty ,t.newprod_tiem
FROM    
    ( 
    select 
        b.branch_clsno,b.branch_clsname,
        b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
		b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
		b.item_brandname,b.supcust_no,b.supcust_name,b.unit_no,b.item_size,
		b.so_qty,b.so_amt,b.avg_cost_amt,b.avg_profit_amt,
		b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6,
		sum(s.stock_qty) as stock_qty, b.newprod_tiem,b.year_no,b.season_name
	from (
        SELECT    
                    g.branch_clsno,
                    g.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,
                    a.item_no AS item_no ,
                    b.item_name AS item_name ,
                    b.item_subno AS item_subno ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS sale_way ,
                    SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS so_qty,
                    SUM(a.sale_amt - a.ret_amt) AS so_amt,
                    SUM(( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_cost_amt,
                    SUM(a.sale_amt - a.ret_amt - ( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_profit_amt,               
                    b.item_clsno AS item_clsno ,
                    c.item_clsname AS item_clsname ,
                    d.item_brand AS item_brand ,
                    d.item_brandname AS item_brandname ,
                    b.main_supcust AS supcust_no ,
                    b.unit_no AS unit_no,
                    b.item_size AS item_size,  
                    b.year_no,sn.season_name,  
                    f.sup_name AS supcust_name,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=max(b.pro_code1)) as pro_code1,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=max(b.pro_code2)) as pro_code2,  
                    (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=max(b.pro_code3)) as pro_code3,  
                    (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=max(b.pro_code4)) as pro_code4,  
                    (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=max(b.pro_code5)) as pro_code5,  
                    (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=max(b.pro_code6)) as pro_code6,CONVERT(VARCHAR(15), b.newprod_tiem, 23) AS newprod_tiem
          FROM      t_rm_daysum a
                    INNER JOIN t_da_jxc_daysum x ON a.item_no = x.item_no AND a.oper_date = x.oper_date AND LEFT(a.branch_no, 4) = x.branch_no
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.sale_qty <> 0 OR a.ret_qty <> 0 OR a.giv_qty <> 0 )
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no
                    INNER JOIN t_bd_supcust_info f ON b.main_supcust = f.supcust_no AND f.supcust_flag = 'S'
                    INNER JOIN t_bd_branch_area g on g.branch_clsno = e.branch_clsno   
                    left join t_bd_season_code sn  ON sn.season_id=b.season_no           
          {0}
          GROUP BY  a.branch_no ,
                    e.branch_name ,
                    a.item_no ,
                    b.item_name ,
                    b.item_subno ,
                    b.item_sup_flag ,
                    b.item_clsno ,
                    c.item_clsname ,
                    d.item_brand ,
                    d.item_brandname ,
                    b.main_supcust ,
                    f.sup_name,
                    b.unit_no,
                    b.item_size,
                    g.branch_clsno,
                    g.branch_clsname,b.newprod_tiem,
                    b.year_no,sn.season_name
        ) b left join t_im_branch_stock as s on b.branch_no = left(s.branch_no,4) and s.item_no = b.item_no
            group by b.branch_clsno,b.branch_clsname,b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
		        b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
		        b.item_brandname,b.supcust_no,b.supcust_name,
		        b.so_qty,b.so_amt,b.avg_cost_amt,b.avg_profit_amt,b.unit_no,b.item_size,
		        b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6, b.newprod_tiem,b.year_no,b.season_name
        ) t   ";
            // The template is returned with {0} and {1} still unfilled, so it must go through
            // string.Format before it is run.
            return branchSql;
        }

    }
}
