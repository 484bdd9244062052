/*
 * Builds the SQL text and parameter list for a profit summary taken from daily sales summary rows,
 * grouped by branch class, branch, two-character item class and supply mode. GetSqlString picks a
 * base query, either the inline one or GetBranchSql when wh_flag is "1". It then collects filter,
 * branch-permission and item-permission fragments and splices them into the query's {0} slot.
 * GetParams runs the same presence checks on the same conditions to supply each @ placeholder, so
 * any filter added or changed in one method must be mirrored in the other. RowSql exposes the same
 * text to the grouped report.
 */
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rtm {
    /// <summary>
    /// 毛利分析汇总（类别)应用服务
    /// </summary>
    public partial class RptProfitAnalysisTotalClassNoGroupAppService : BaseReportAppService<RptProfitAnalysisTotalClassDTO> {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query sums per group: quantity is sold minus returned plus sent, cost is
            // that quantity times cost_price, and profit is net amount minus cost. The outer query
            // adds profit_rate, forced to 0 when so_amt is 0; for example so_amt 200 and cost 150
            // give profit 50 and rate 0.25. Rows whose three quantities are all zero are dropped
            // in the join. Rows lacking a matching class, brand, branch or branch area are dropped
            // by the inner joins. {0} must stay before GROUP BY because it receives the WHERE
            // clause.
            string sqlStr = @"SELECT  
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
                    LEFT(b.item_clsno,2),
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t  ";





            // The fragments appended below refer to aliases a, b, e and f, so any replacement
            // query needs those aliases and a {0} slot for the filters to apply.
            if (conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1")
            {
                sqlStr = GetBranchSql();
            }
            StringBuilder sbSql = new StringBuilder();
            // Missing, null or whitespace-only values add no fragment; GetParams uses the
            // identical test, so a placeholder is never left without a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                sbSql.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                sbSql.Append(" AND a.oper_date <= @endDate");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // GetParams appends "%" to the value, so this is a prefix match: "01" matches
                // "01", "0101" and so on.
                sbSql.Append(" AND e.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                // ISNULL turns a missing branch class into an empty string before the prefix
                // match.
                sbSql.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sbSql.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sbSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // The same setting is read again in GetParams; "1" means exact brand match there,
                // anything else means prefix match, and the two choices must agree.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_6bit == "1")
                {
                    sbSql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sbSql.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sbSql.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // "ALL" disables the filter. A NULL item_sup_flag counts as 'A', matching the ISNULL
            // default used by the CASE in the base query.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                sbSql.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                sbSql.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season is compared with = and its parameter gets no "%", so only an exact code
                // matches.
                sbSql.Append(" AND  (b.season_no = @season_id)");
            }


            #region 数据权限

            // The returned value is written into the SQL text itself rather than bound as a
            // parameter, and is used below as a comparison operand or as an IN list depending on
            // the login kind.
            string str_subSql_Part = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //如果不是总账户则添加门店过滤
            if (currentOperId != "1001")
            {
                //门店授权/督导连锁授权
                if (currentBranchNo != "0000")
                {
                    //对门店授权表的连锁判断
                    if (!string.IsNullOrEmpty(str_subSql_Part))
                    {
                        // Compares the first four characters of a.branch_no; a header branch sees
                        // the branches it heads plus a trade_type '1' branch with the same number,
                        // while any other branch sees only its own rows.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + str_subSql_Part + " or (trade_type = '1' and branch_no =" + str_subSql_Part + ") )");
                        }
                        else
                        {
                            sbSql.Append(" AND left(a.branch_no,4)=" + str_subSql_Part);
                        }
                    }
                    else
                    {
                        // With no granted branch the always-false condition yields an empty report
                        // instead of an unfiltered one.
                        sbSql.Append(" AND 1=2");
                    }
                }
                //如果是区域经理授权
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(str_subSql_Part))
                    {
                        // An area login is limited to the granted branches and, on the next line,
                        // also loses every trade_type '1' branch.
                        sbSql.Append(" AND left(a.branch_no,4) IN(" + str_subSql_Part + ")");
                        sbSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//主账户经理
                {
                    if (!string.IsNullOrEmpty(str_subSql_Part))
                    {
                        // The granted value is only tested for emptiness here; rows are kept
                        // unless their branch has a header other than "0000" or is trade_type '1'.
                        sbSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }
                }
            }
            #endregion


            #region 商品权限
            //品牌授权
            DataRightType brtType = default(DataRightType);
            string brt_addInStr = null;
            // Item permissions apply only when price data authorization is switched on; when it is
            // off no item restriction is added at all.
            bool priceOpen = this.UsePriceDataAuthorization();
            bool hasBrt = this.CheckDataGrant(currentOperId, out brtType, out brt_addInStr);
            if (priceOpen)
            {
                if (hasBrt)
                {
                    if (brtType == DataRightType.ByBrand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // brt_addInStr is placed straight into the IN list, so it must already
                            // be a comma-separated list of SQL literals.
                            sbSql.AppendFormat(" AND (b.item_brand IN({0})) ", brt_addInStr);
                        }
                        else
                        {
                            // With the setting off, a granted code matches when it equals the
                            // first one or two characters of the brand, so grants of either length
                            // work.
                            sbSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", brt_addInStr);//不算级数，全文件全匹配
                        }
                    }
                    else if (brtType == DataRightType.ByItemCategory)
                    {
                        // Category grants match the first one or two characters of the item class
                        // the same way.
                        sbSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", brt_addInStr);//不算级数，全文件全匹配
                    }

                }
                else
                {
                    // Authorization is on but the operator has no grant, so nothing is returned.
                    sbSql.Append(" AND 1=2");
                }
            }
            #endregion




            // When no fragment was added the slot is empty; otherwise "WHERE 1=1" lets every
            // fragment begin with AND, giving for example " WHERE 1=1  AND a.oper_date >=
            // @beginDate".
            string sqlWhere = sbSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSql.ToString()) : "";

            // Because the base query goes through string.Format, any literal brace added to it
            // would have to be doubled.
            string finalSql = string.Format(sqlStr, sqlWhere);

            return finalSql;
        }

        /// <summary>
        /// 本报表的行查询，分组的同名报表（RptProfitAnalysisTotalClass）用它
        /// </summary>
        internal string RowSql(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Delegates unchanged, so the grouped report gets exactly this report's filters and
            // permissions; it still needs GetParams for the placeholders.
            return GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {

            // Each entry matches a placeholder that GetSqlString adds under the same condition;
            // parameters are never added for permission fragments, which are written into the
            // text.
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // Trailing "%" makes the LIKE a prefix match, e.g. " 01 " becomes "01%".
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // Must give the same answer as the read in GetSqlString: "1" pairs the exact value
                // with =, otherwise "%" pairs with LIKE.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_6bit == "1")
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Passed as given, so it is compared with item_sup_flag codes, with 'A' also
                // matching NULL.
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Empty when no condition is set, which matches the query having no WHERE clause.
            return paramList;
        }


    }
}
