/*
 * Builds the SQL text and parameter list for a profit report that totals daily sales per branch
 * area, branch, brand and sale way. GetSqlString picks a query template, collects filter fragments
 * from the condition keys, the operator's branch grant and the data-grant setting, and places them
 * as a WHERE clause into the template's {0}. GetParams supplies the values for the @ placeholders
 * that GetSqlString writes. Both methods test each condition key the same way, so a placeholder
 * and its parameter are always added together, and changing one method needs the same change in
 * the other.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptProfitAnalysisBrandNoGroupAppService : BaseReportAppService<RptProfitAnalysisBrandDTO>
    {
        /// <summary>
        /// Returns the finished SQL string; filter values travel only as @ placeholders, while
        /// branch and data-grant values are written into the text itself.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query nets each daily row and sums per group: qty = pos_qty - pos_ret_qty
            // + pos_send_qty, amount = pos_amt - pos_ret_amt, cost = qty * cost_price, profit =
            // amount - cost. For example, 10 sold, 2 returned, 1 sent, 100 sold less 20 returned,
            // cost price 5 gives qty 9, so_amt 80, cost 45, profit 35, and profit_rate 35 / 80 =
            // 0.4375. The outer CASE returns 0 instead of dividing when so_amt is 0. The extra
            // join condition leaves out rows whose three quantities are all zero. The sale-way
            // CASE is repeated in GROUP BY because an alias cannot be used there, and a null flag
            // counts as A.
            string sqlSearch = @"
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
          GROUP BY  
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    b.item_brand ,
                    d.item_brandname ,       
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";

            // When wh_flag is exactly "1" the template from GetBranchSql replaces the whole query,
            // and the same WHERE clause is placed into it, so it has to use the aliases a, b, e
            // and f that the filters below refer to.
            if (conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1")
            {
                sqlSearch = GetBranchSql();
            }

            // Every fragment starts with " AND " so that the fragments can follow "WHERE 1=1" in
            // any combination.
            var fieldsAndwhere = new StringBuilder();
            // A condition counts only when its key is present and its trimmed text is not empty;
            // GetParams uses the same test, so the @beginDate placeholder and its value appear
            // together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND a.oper_date <= @endDate");
            }
            // GetParams adds a trailing % to this value, so the LIKE matches by prefix: "01"
            // matches branch "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                // ISNULL turns a missing area code into an empty string before the LIKE is
                // applied.
                fieldsAndwhere.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // The system setting brand_one_level_6bit, default "0", decides the match: "1"
                // compares the brand exactly, any other value does a prefix LIKE. GetParams reads
                // the same setting to decide whether to append %, so the two must agree.
                var brand_one_level_flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_flag == "1")
                {
                    fieldsAndwhere.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    fieldsAndwhere.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // A blank value or "ALL" adds no sale-way filter.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim())
                && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // An item with no supply flag counts as A, the same default the template's CASE
                // uses, so filtering on A also returns those items.
                fieldsAndwhere.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season is an exact match; GetParams adds no % to it.
                fieldsAndwhere.Append(" AND  (b.season_no = @season_id)");
            }

            // The value returned here is written directly into the SQL text below, used with = in
            // one branch and inside IN(...) in another.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 gets no branch restriction at all; every other operator falls into one
            // of the branches below.
            if (currentOperId != "1001")
            {  //普通操作员

                // Operator on a branch other than 0000. An empty grant adds "1=2", so the query
                // returns no rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a header branch the allowed branches are those whose branch_header
                        // is the granted value, plus the granted branch itself when its trade_type
                        // is '1'. Otherwise only branches whose first four characters equal the
                        // grant are kept.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            fieldsAndwhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            fieldsAndwhere.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        fieldsAndwhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo.Equals("0000") && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        fieldsAndwhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        fieldsAndwhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        fieldsAndwhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo.Equals("0000"))
                { //总部操作员
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        fieldsAndwhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        fieldsAndwhere.Append(" AND 1=2");
                    }
                }
            }

            // CheckDataGrant runs on every call, but its result is used only when
            // UsePriceDataAuthorization returns true.
            DataRightType dataClsType; string dataClsCodes;
            var useDataGrant = UsePriceDataAuthorization();
            var existsDataGrant = CheckDataGrant(currentOperId, out dataClsType, out dataClsCodes);
            if (useDataGrant)
            {
                // With data authorization on, an operator who has no brand or class grant gets
                // "1=2" and sees nothing. A grant type other than Brand or Class adds no filter.
                if (existsDataGrant)
                {
                    if (dataClsType == DataRightType.Brand)
                    {
                        //按品牌权限
                        var brand_one_level_flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // dataClsCodes is placed inside IN(...) as written, so it has to already
                        // be a SQL value list. With the setting at "1" brands match the list
                        // exactly; otherwise a brand passes when its first one or two characters
                        // are in the list.
                        if (brand_one_level_flag == "1")
                        {
                            fieldsAndwhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataClsCodes);
                        }
                        else
                        {
                            fieldsAndwhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataClsCodes);
                        }
                    }
                    else if (dataClsType == DataRightType.Class)
                    {
                        //按商品类别权限
                        fieldsAndwhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataClsCodes);
                    }
                }
                else
                {
                    //没有对应的 品牌权限  或  商品类别权限 
                    //不允许查询数据
                    fieldsAndwhere.Append(" AND 1=2");
                }
            }

            // With no fragments there is no WHERE clause at all; otherwise "WHERE 1=1" starts the
            // AND chain.
            var whereSql = fieldsAndwhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", fieldsAndwhere) : "";


            // The only braces in the default template are {0}, so Format replaces just that slot
            // with the WHERE clause.
            var sql = string.Format(sqlSearch, whereSql);
            return sql;
        }

        /// <summary>
        /// Builds the values for the placeholders GetSqlString wrote, using the same key tests in
        /// the same order.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // The dates are passed as trimmed strings and are not parsed here.
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing % turns each LIKE filter into a prefix match; branch, area, item,
                // class, supplier and year all get it.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // Reads the same setting as GetSqlString: with "1" the brand is passed unchanged
                // for the = test, otherwise with % for the prefix LIKE.
                var brand_one_level_flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_flag == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim())
                && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // The code is passed as entered, for example "C", and the SQL compares it with
                // item_sup_flag.
                parameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season is passed without % because its filter uses =.
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // The list holds only the values whose conditions were set, which matches the
            // placeholders that appear in the SQL.
            return parameters;
        }

    }
}
