/*
 * Builds the T-SQL text and its parameters for a sales and profit report grouped by branch area,
 * branch, brand and sale way. GetSqlString starts from a query with a {0} slot. It may swap that
 * query for GetBranchSql when wh_flag is "1". It then fills the slot with a WHERE clause built
 * from the request conditions, the operator's branch grant and the operator's data rights.
 * GetParams reads the same conditions and applies the same trimmed, non-empty tests, so each @name
 * that the WHERE clause mentions gets a value. GetDefaultSort returns branch_no as the default
 * sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{

    public partial class RptProfitAnalysisBrandAppService : BaseGroupReportAppService<RptProfitAnalysisBrandDTO>
    {
        /// <summary>
        /// Returns the complete SQL string. A filter adds a predicate only when its key exists and
        /// its value is non-blank after trimming. Filter values are bound later through GetParams,
        /// but the grant and data-right lists are written directly into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
        string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql
            // The inner query sums daily ledger rows. Net quantity is sales minus returns plus
            // sends, net amount is sales minus returns, and cost is net quantity times cost_price.
            // Example: pos_qty 10, pos_ret_qty 2, pos_send_qty 1, cost_price 5, pos_amt 100,
            // pos_ret_amt 20 gives so_qty 9, so_amt 80, avg_cost_amt 45, avg_profit_amt 35 and
            // profit_rate 0.4375. When so_amt is 0, profit_rate is 0 instead of a division by
            // zero. Any literal brace added here would need doubling because string.Format fills
            // {0}.
            string sqlString = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_brand,t.item_brandname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_brand AS item_brand ,
                    d.item_brandname AS item_brandname ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                  
          FROM      t_da_jxc_daysum a
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no  
                    INNER JOIN t_bd_branch_area f on f.branch_clsno = e.branch_clsno                             
          {0}
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    b.item_brand ,
                    d.item_brandname ,       
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";
            #endregion

            #region wh_flag为1时为仓店共享报表
            // When wh_flag is "1", the whole base query is replaced. The predicates below still
            // refer to aliases a, b, e and f, so the replacement needs those aliases and a {0}
            // slot for the WHERE clause to land in.
            if (conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1")
            {
                sqlString = GetBranchSql();
            }
            #endregion
            // Every predicate begins with AND. This lets them be appended in any order after the
            // WHERE 1=1 that is added at the end.
            StringBuilder sqlWhere = new StringBuilder();
            // Both date bounds are inclusive, and each one applies on its own if only one is
            // given.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND a.oper_date <= @endDate");
            }

            #region 店铺条件过滤
            // Branch and branch-class filters are prefix matches, because GetParams appends %. For
            // example, "01" matches "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            #endregion

            #region 商品条件过滤
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                //精确查询
                if (this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                {
                    sqlWhere.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sqlWhere.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            //过滤商品销售方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // A null item_sup_flag counts as "A", the same default that the select's CASE
                // uses. So choosing "A" also returns items that have no flag. A value of "ALL" or
                // a blank value adds no filter.
                sqlWhere.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }

            // year_no is a prefix match, while season_id below must match exactly.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                sqlWhere.Append(" AND  (b.season_no = @season_id)");
            }
            #endregion

            //不是总部就要过滤授权门店
            string branchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // When currentOperId is "1001", no branch restriction is added. Otherwise the grant
            // text is concatenated as is and compared with the first four characters of
            // a.branch_no, so it has to be valid SQL in that position.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grant yields AND 1=2, which returns no rows rather than all rows.
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, this keeps rows of branches whose branch_header
                            // equals the grant. It also keeps the granted branch itself when its
                            // trade_type is '1'.
                            sqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrant + " or (trade_type = '1' and branch_no =" + branchGrant + ") )");
                        }
                        else
                        {
                            sqlWhere.Append(" AND left(a.branch_no,4)=" + branchGrant);
                        }
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // With area login under "0000", only the granted branches remain, and every
                    // branch with trade_type '1' is then removed.
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        sqlWhere.Append(" AND left(a.branch_no,4) IN(" + branchGrant + ")");
                        sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Here the grant is only tested for emptiness, and its content is not used. A
                    // row is dropped when its first four characters match a branch whose
                    // branch_header is not '0000' or whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
            }

            #region 数据权限
            DataRightType dataType;
            string dataId;
            // Data rights apply only when price data authorization is on. In that case an operator
            // without a grant gets AND 1=2. An operator whose grant type is neither Brand nor
            // ItemCategory gets no extra filter.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();//售价权限是否启用
            bool dataGrant = CheckDataGrant(currentOperId, out dataType, out dataId);
            string brandOneLevel;
            if (usePriceDataAuthorization)
            {
                if (dataGrant)
                {
                    if (dataType == DataRightType.Brand)//根据品牌授权
                    {
                        brandOneLevel = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel == "1")//开启品牌一级6位编码
                        {
                            // dataId goes into IN(...) unchanged, so it has to already be a SQL
                            // list. Under the six-bit brand setting a brand must appear whole.
                            // Otherwise a brand passes when its first one or two characters are
                            // listed, so a grant of '12' covers brand '1234'.
                            sqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataId);
                        }
                        else
                        {
                            sqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataId);
                        }
                    }
                    else if (dataType == DataRightType.ItemCategory)//根据品类授权
                    {

                        // Category grants always compare the one- or two-character prefix of
                        // item_clsno, whatever the brand setting is.
                        sqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataId);
                    }
                }
                else
                {
                    sqlWhere.Append(" AND 1=2");//无授权
                }
            }
            #endregion
            // When no predicate was added, the {0} slot becomes empty and the query runs with no
            // WHERE clause.
            string where = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            string finalSql = string.Format(sqlString, where);
            return finalSql;
        }

        #region 超级查询、设置默认排序
        /// <summary>
        /// 用于超级查询
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // This mirrors GetSqlString key by key. A predicate without its parameter makes SQL
            // Server reject the undeclared variable. A parameter whose predicate is missing is
            // simply unused.
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // LIKE values get a trailing % and become prefix matches. Exact filters are passed
                // trimmed without it: sale_way, season_id, and item_brand under the six-bit
                // setting.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                //精确查询
                if (this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            //过滤商品销售方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // The trimmed code is compared with item_sup_flag and, for "A", also matches null
                // flags through the predicate's first branch.
                sqlParams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return sqlParams;
        }
        /// <summary>
        /// 默认的排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // branch_no is a column of the outer select, so it can be used as the default sort
            // key.
            return "branch_no";
        }

        #endregion

    }
}
