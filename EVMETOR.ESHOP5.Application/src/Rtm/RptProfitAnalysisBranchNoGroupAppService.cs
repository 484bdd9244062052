/*
 * Builds the profit analysis report grouped by branch area, branch and sale-way label.
 * GetSqlString uses GetBranchSql's query when wh_flag is "1"; otherwise it uses PosSql, which is
 * that same query rewritten by ToPosSql to read point-of-sale columns. It then fills the query's
 * {0} slot with ProfitWhere. ProfitWhere writes one predicate per supplied filter and appends
 * GrantWhere's branch and item permission predicates. GetParams supplies the values, testing the
 * same keys and the same brand setting. GetSumSqlString gives the totals fragment, which
 * recomputes the rate from the summed amounts.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ComponentModel.Composition;
using EVMETOR.ESHOP5.Domain.Rtm;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisBranchNoGroupAppService : BaseReportAppService<RptProfitAnalysisBranchDTO>
    {
        /// <summary>
        /// The totals profit_rate is total profit divided by total sales, not a sum of row rates,
        /// and it is 0 when sales total 0. For example, rows with 35/80 and 10/20 give 45/100 =
        /// 0.45.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }

        /// <summary>
        /// Each key is tested with the same null-safe trim used in ProfitWhere, so a parameter
        /// exists exactly when its predicate was written. Most values get a trailing '%' for prefix
        /// LIKE matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // When brand_one_level_6bit is "1", the brand is matched with = and gets no '%'.
                // Otherwise it is a prefix, so brand '01' becomes '01%'. ProfitWhere reads the
                // same setting to choose between = and LIKE.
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

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                paras.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            // sale_way 'ALL' means no sale-way filter; ProfitWhere skips the predicate under the
            // identical test.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim()!="ALL")
            {
                paras.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                paras.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // season_id is compared with =, so no '%' is added.
                paras.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            
            return paras;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 前台销售的行查询：仓店共享报表的 SQL（GetBranchSql，t_rm_daysum 连日进销存取成本价）改为日进销存（t_da_jxc_daysum）
        /// 的前台销售列（pos_*）与同一行的成本价，{0} 为条件；分组的同名报表也用它
        /// </summary>
        internal string PosSql
        {
            // Recomputed on every read from GetBranchSql's current text.
            get { return ToPosSql(GetBranchSql()); }
        }

        /// <summary>
        /// 仓店共享报表的 SQL 改为日进销存的前台销售（见 PosSql）；商品毛利报表也用它
        /// </summary>
        internal static string ToPosSql(string branchSql)
        {
            // Each Replace needs an exact textual match, spacing included; if GetBranchSql's
            // wording changes, that step silently does nothing. Removing the x join works only
            // because x.cost_price is then rewritten to a.cost_price, which leaves no reference to
            // x. The quantity and amount expressions are replaced everywhere they appear,
            // including inside the cost and profit sums and in the join's nonzero-quantity test.
            return branchSql.Replace("INNER JOIN t_da_jxc_daysum x ON a.item_no = x.item_no AND a.oper_date = x.oper_date AND LEFT(a.branch_no, 4) = x.branch_no", "")
                .Replace("t_rm_daysum a", "t_da_jxc_daysum a").Replace("x.cost_price", "a.cost_price")
                .Replace("a.sale_qty - a.ret_qty + a.giv_qty", "a.pos_qty - a.pos_ret_qty + a.pos_send_qty")
                .Replace("a.sale_amt - a.ret_amt", "a.pos_amt - a.pos_ret_amt")
                .Replace("a.sale_qty <> 0 OR a.ret_qty <> 0 OR a.giv_qty <> 0", "a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0");
        }

        /// <summary>
        /// 行查询：wh_flag 为 1 时为仓店共享报表（GetBranchSql）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A missing wh_flag, or any value other than "1", selects PosSql. The alias "f"
            // matches t_bd_branch_area f in both query forms, so the branch_clsno filter reads
            // that table.
            string sql = conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1" ? GetBranchSql() : PosSql;
            return string.Format(sql, ProfitWhere(conditions, "f", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// 毛利分析（门店/商品）的条件：a 为日汇总、b 为商品、e 为门店、areaAlias 为门店区域，参数同 GetParams；
        /// 再加门店授权与商品（品牌/类别）授权
        /// </summary>
        internal string ProfitWhere(Dictionary<string, JToken> conditions, string areaAlias, string currentOperId, string currentBranchNo,
            bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The branch filter is on e, the branch table, while GrantWhere restricts
                // a.branch_no; the join makes these the same branch.
                sb.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                sb.AppendFormat(" AND ISNULL({0}.branch_clsno,'') LIKE @branch_clsno", areaAlias);
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            string brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // The choice between = and LIKE must follow the brand setting GetParams reads;
                // otherwise the value would carry a stray '%' or be missing one.
                sb.Append(brandOneLevel == "1" ? " AND b.item_brand = @item_brand" : " AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // An item with no flag counts as 'A', which matches the
                // ISNULL(b.item_sup_flag,'A') used for the label in the SELECT. Any other code
                // must equal @sale_way exactly.
                sb.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND (b.season_no = @season_id)");
            }
            // Permission predicates are always appended after the filters, so an empty string
            // comes back only when no filter applies and GrantWhere adds nothing.
            sb.Append(GrantWhere("a.branch_no", "b", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
            return sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb) : "";
        }

        /// <summary>
        /// 门店授权（branchCol 为门店列）与商品品牌/类别授权（item 为商品表别名）的条件，各以 AND 开头
        /// </summary>
        internal string GrantWhere(string branchCol, string item, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            string brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

            #region 数据权限
            // The grant value is concatenated into the SQL text as is, so it must already be valid
            // SQL for both = and IN.
            string grant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch predicate at all. For any other operator, an empty
            // grant adds 1=2, so no rows are returned.
            if (currentOperId != "1001")
            {
                if (string.IsNullOrEmpty(grant))
                {
                    sb.Append(" AND 1=2");
                }
                else if (currentBranchNo != "0000")
                {
                    // Branches are compared on their first four characters, so '000101' is judged
                    // as '0001'. A header branch may see branches whose branch_header equals the
                    // grant, plus the grant branch itself when its trade_type is '1'. Any other
                    // branch is limited to the grant.
                    if (IsBranchHeader(currentBranchNo))
                    {
                        sb.Append(" AND left(" + branchCol + ",4) IN( select branch_no from t_bd_branch_info where branch_header = " + grant + " or (trade_type = '1' and branch_no =" + grant + ") )");
                    }
                    else
                    {
                        sb.Append(" AND left(" + branchCol + ",4)=" + grant);
                    }
                }
                else if (isAreaLogin)
                {
                    // An area login under branch 0000 may see the granted list, minus the branches
                    // whose trade_type is '1'.
                    sb.Append(" AND left(" + branchCol + ",4) IN(" + grant + ")");
                    sb.Append(" AND left(" + branchCol + ",4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                }
                else
                {
                    // Here the grant is not used. Branches listed with a header other than '0000',
                    // or with trade_type '1', are excluded.
                    sb.Append(" AND left(" + branchCol + ",4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                }
            }
            #endregion

            #region 商品权限
            DataRightType rightType;
            string rightIn;
            bool hasRight = CheckDataGrant(currentOperId, out rightType, out rightIn);
            // Item rights apply only when UsePriceDataAuthorization is true. Without a right, 1=2
            // empties the result, and a right type other than Brand or Class adds nothing. rightIn
            // is dropped into IN(...) unchanged, so it must be a SQL value list.
            if (UsePriceDataAuthorization())
            {
                if (!hasRight)
                {
                    sb.Append(" AND 1=2");
                }
                else if (rightType == DataRightType.Brand)
                {
                    // With the brand setting "1", the full brand must appear in rightIn. Otherwise
                    // its first two or first one characters are checked, so brand '0105' passes
                    // when the list holds '01' or '0'.
                    sb.AppendFormat(brandOneLevel == "1" ? " AND ({1}.item_brand IN({0})) " : " AND (left({1}.item_brand,2) IN({0}) OR  left({1}.item_brand,1) IN({0})) ", rightIn, item);
                }
                else if (rightType == DataRightType.Class)
                {
                    // Class rights test the first two or first one characters of item_clsno
                    // against the same list.
                    sb.AppendFormat(" AND (left({1}.item_clsno,2) IN({0}) OR left({1}.item_clsno,1) IN({0})) ", rightIn, item);
                }
            }
            #endregion
            return sb.ToString();
        }

        /// <summary>
        /// Each daily summary row is matched to t_da_jxc_daysum on item, date and four-character
        /// branch to take cost_price. Cost is net quantity times that price, and profit is net
        /// amount minus cost. For example, sale_qty 10, ret_qty 2, giv_qty 1, sale_amt 100, ret_amt
        /// 20 and cost 5 give qty 9, amount 80, cost 45, profit 35 and rate 0.4375. The inner joins
        /// drop rows whose item, class, brand, branch or area is missing, and only rows with some
        /// nonzero quantity count.
        /// </summary>
        private string GetBranchSql()
        {
            // Rows are grouped by the sup-flag label: null and 'A' give 购销, 'C' gives 联营, 'F'
            // gives 扣率代销 and any other code gives 代销, so sale_way holds the label. The {0}
            // condition text sits before GROUP BY. profit_rate is computed in the outer query with
            // a guard against zero sales.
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
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";
            return sqlBranch;
        }
    }

}
