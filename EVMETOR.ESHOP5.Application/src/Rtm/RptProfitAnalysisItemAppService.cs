/*
 * Supplies the pieces of a profit report with one row per store and item, which a generic
 * grouped-report base class puts together: the row SQL, the summary columns and their expressions,
 * the SQL parameters built from the request's conditions, and the grouping and sort fields.
 * GetSqlString picks one of two row queries from the wh_flag condition. It then fills that query's
 * {0} and {1} slots with a WHERE clause and a supplier-name expression taken from the related
 * no-group report services. GetParams turns the same conditions dictionary into parameters, most
 * of them prefix patterns. Both summary methods recompute profit_rate from the summed sales and
 * profit instead of adding up the per-row rates.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{

    /// <summary>
    /// Keeps no state of its own: each override builds a new string or collection on every call,
    /// and GetParams also reads one system setting through _sysSetSrv.
    /// </summary>
    public class RptProfitAnalysisItemAppService : BaseGroupReportAppService<RptProfitAnalysisItemDTO>
    {
        /// <summary>
        /// A select list of aggregates whose aliases match the DTO's decimal properties. so_qty,
        /// so_amt, stock_qty, avg_cost_amt and avg_profit_amt are plain sums.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // profit_rate is recomputed from the summed amounts, not by summing row rates. For
            // example, rows with profit 10 on sales 100 and profit 30 on sales 100 give 40/200 =
            // 0.2. The CASE returns 0 when net sales are zero, to avoid dividing by zero.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,sum(stock_qty) as stock_qty, 
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        /// <summary>
        /// profit_rate here uses iif where GetSumSqlString uses CASE, but both give the same value:
        /// summed profit 40 on summed sales 200 gives 0.2, and summed sales of 0 gives 0. It is
        /// tagged SumType.Average, while the other five entries use the one-argument constructor.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // The keys must match the column aliases in GetSumSqlString and the DTO property
            // names.
            return new Dictionary<string, SumExpression>
            {
           {"so_qty", new SumExpression("SUM(so_qty)")},
           {"so_amt",new SumExpression("SUM(so_amt)")},
           {"stock_qty",new SumExpression("SUM(stock_qty)")},
           {"avg_cost_amt",new SumExpression("SUM(avg_cost_amt)")},
           {"avg_profit_amt",new SumExpression("SUM(avg_profit_amt)")},
           {"profit_rate",new SumExpression(SumType.Average,"iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))")}
             };
        }

        /// <summary>
        /// Each filter is added only when its key is present and its trimmed value is non-empty.
        /// Most values get a trailing "%" for prefix matching, so "01" matches "01", "0105" and so
        /// on. Missing keys add no parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            // A new list on each call, so an empty conditions dictionary yields an empty list.
            List<SqlParameter> paras = new List<SqlParameter>();

            // ToObject<string>() returns null for a JSON null. The ?. stops the Trim call from
            // throwing, and the null-or-empty test then skips the filter. A value of "  01 "
            // becomes "01%".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));

            // item_no and item_clsno follow the same trim-then-append pattern, so a code such as
            // "01" matches every code that starts with "01".
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // With brand_one_level_6bit set to "1", the brand is matched exactly without "%".
                // Any other value, including the default "0", falls back to prefix matching.
                string OneLevelBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // The setting is compared as a string, so only the exact text "1" selects exact
                // brand matching.
                if (OneLevelBrand == "1")
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            // supcust_no uses the same prefix matching as branch_no.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
                paras.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));

            // "ALL" means no sale-mode filter, so no parameter is added. sale_way is also matched
            // exactly, with no "%".
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
                paras.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));

            // year_no also gets a trailing "%", so a partial value such as "19" matches any year
            // value that starts with those digits.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
                paras.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));

            // season_id is passed without "%", so it is matched exactly.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
                paras.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));

            // Only filters that were supplied produce parameters. The time argument is not read in
            // this method.
            return paras;

        }

        protected override List<string> GetGroupByFields()
        {
            // Totals are grouped per store only. Item-level rows roll up under each branch_no.
            return new List<string> { "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            // Empty on purpose, so ordering falls back to GetDefaultSort.
            List<string> sortFields = new List<string> { };
            return sortFields;
        }

        /// <summary>
        /// The same field as the single grouping key in GetGroupByFields.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 行查询：同不分组的同名报表（RptProfitAnalysisItemNoGroup），wh_flag 为 1 时为仓店共享报表（GetBranchSql）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // wh_flag is compared as a string, so only the value "1" picks GetBranchSql. A missing
            // key or any other value uses the PosSql query of
            // RptProfitAnalysisItemNoGroupAppService.
            string sql = conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1"
                ? GetBranchSql() : new RptProfitAnalysisItemNoGroupAppService().PosSql;
            // string.Format puts the WHERE clause from ProfitWhere into {0}. That clause is built
            // with the alias "g" and the current operator, branch and area context. {1} receives
            // the supplier-name expression from SupName. Both row queries must therefore keep
            // exactly these placeholders, and any literal brace added to them would have to be
            // doubled.
            return string.Format(sql, new RptProfitAnalysisBranchNoGroupAppService().ProfitWhere(conditions, "g", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo),
                RptProfitAnalysisItemNoGroupAppService.SupName(currentBranchNo));
        }

        /// <summary>
        /// The innermost query joins daily sales a to the daily stock summary x on item, date and
        /// the first four characters of a.branch_no. Every branch_no that shares those four
        /// characters therefore uses the same x.cost_price. Quantity subtracts returns and adds
        /// gifts: 10 sold, 2 returned and 1 given gives so_qty 9, and at cost_price 5 that makes
        /// avg_cost_amt 45. so_amt subtracts only returns, so gifts add cost but no sales. The join
        /// on b drops rows whose three quantities are all zero.
        /// </summary>
        private string GetBranchSql()
        {
            // Per-store, per-item rows. Inner query sums daily sales and costs them at
            // x.cost_price; outer query adds stock_qty from t_im_branch_stock. {0} receives the
            // WHERE clause and {1} the supplier-name expression. Both are filled by the caller.
            string sql =
@"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_no,t.item_name,t.item_subno,
t.sale_way,t.item_clsno,t.item_clsname,t.item_brand,t.unit_no,t.item_size,t.item_picture,
t.item_brandname,t.supcust_no,supcust_name={1},
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
t.pro_code1,t.pro_code2,t.pro_code3,t.pro_code4,t.pro_code5,t.pro_code6,t.stock_qty ,t.newprod_tiem,t.year_no,t.season_name
FROM    
    ( 
    select
        b.branch_clsno,b.branch_clsname,item_picture=max(b.item_picture),
        b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
		b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
		b.item_brandname,b.supcust_no,b.supcust_name,b.unit_no,b.item_size,
		b.so_qty,b.so_amt,b.avg_cost_amt,b.avg_profit_amt,
		b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6,
		sum(s.stock_qty) as stock_qty ,b.newprod_tiem,b.year_no,b.season_name
	from (
        SELECT    
                    g.branch_clsno,
                    g.branch_clsname,
                    a.branch_no AS branch_no,item_picture=max(b.item_picture),
                    e.branch_name AS branch_name ,
                    a.item_no AS item_no ,
                    b.item_name AS item_name ,
                    b.item_subno AS item_subno ,
                    b.unit_no AS unit_no,
                    b.item_size AS item_size,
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
                    f.sup_name AS supcust_name,
                    b.year_no,sn.season_name,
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
                    f.sup_name,
                    g.branch_clsno,
                    g.branch_clsname,b.newprod_tiem,
                    b.year_no,sn.season_name
        ) b left join t_im_branch_stock as s on b.branch_no = left(s.branch_no,4) and s.item_no = b.item_no
            group by b.branch_clsno,b.branch_clsname,
                b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
		        b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
		        b.item_brandname,b.supcust_no,b.supcust_name,
		        b.so_qty,b.so_amt,b.avg_cost_amt,b.avg_profit_amt,b.unit_no,b.item_size,
		        b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6 ,b.newprod_tiem,b.year_no,b.season_name
        ) t   ";

            // sale_way holds the label text from the CASE on item_sup_flag, where NULL counts as
            // 'A', and not the flag letter itself. pro_code1 to pro_code6 become code_name values
            // from t_bd_base_code, types S1 to S6, using the largest code in each group. stock_qty
            // adds up the t_im_branch_stock rows whose first four characters of branch_no match
            // the store. It is NULL when no stock row joins.
            return sql;
        }

    }

    /// <summary>
    /// The row shape read from the report query, with property names matching the SQL column
    /// aliases. The numbers are nullable decimals, so a NULL column such as an unmatched stock_qty
    /// can be held as null and not 0.
    /// </summary>
    public class RptProfitAnalysisItemDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_sup_flag { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string supcust_no { get; set; }
        public string supcust_name { get; set; }
        /// <summary>
        /// Label text produced by the query, not the item_sup_flag letter.
        /// </summary>
        public string sale_way { get; set; }
        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// A ratio, not a percentage: 0.2 means profit is 20% of net sales.
        /// </summary>
        public decimal? profit_rate { get; set; }
        /// <summary>
        /// Each pro_code property holds the looked-up code name, not the raw code.
        /// </summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// Text in yyyy-mm-dd form, from CONVERT style 23 in GetBranchSql.
        /// </summary>
        public string newprod_tiem { get; set; }
        public string year_no { get; set; }
        public string season_name { get; set; }
    }
}
