/*
 * Builds the SQL and parameters for a profit report that totals daily sales per branch area,
 * branch, six-character item class and sale way. GetSqlString chooses a template, joins filter
 * fragments from the request, the branch grant and the data-grant setting into one WHERE clause,
 * and puts it into {0}. GetParams must create a parameter for each @ name that GetSqlString
 * writes, and it decides this with the same key tests. Both methods read the brand_one_level_6bit
 * setting, so the brand filter's operator and value form always match.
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
    public partial class RptProfitAnalysisClassNoGroupAppService : BaseReportAppService<RptProfitAnalysisClassDTO>
    {
        /// <summary>
        /// Produces the full query text; request values appear as placeholders, while grant values
        /// are written into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Class codes are cut to their first six characters, so item class "01020304" is
            // reported as "010203". Its name comes from the class row whose code is exactly those
            // six characters. The join on c keeps only classes whose code is at least six
            // characters long, so items in shorter classes drop out. The sums net returns and add
            // sent quantities: 8 sold, 1 returned, 0 sent at cost 3 with amounts 50 less 5 gives
            // qty 7, so_amt 45, cost 21, profit 24. profit_rate is 0 when so_amt is 0, which
            // avoids a divide by zero.
            string sqlSearch = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    LEFT(b.item_clsno,6) AS item_clsno,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,6)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno and LEN(c.item_clsno)>=6  
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no    
                    INNER JOIN t_bd_branch_area f on f.branch_clsno = e.branch_clsno                            
          {0}
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    LEFT(b.item_clsno,6),      
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";

            // Only the exact string "1" switches to the GetBranchSql template. The filters below
            // use the aliases a, b, e and f, so that template has to expose them too.
            if (conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1")
            {
                sqlSearch = GetBranchSql();
            }


            // Fragments are collected with a leading " AND " and are joined after "WHERE 1=1" at
            // the end.
            var fieldsAndwhere = new StringBuilder();
            // Each filter is added only when its key exists and its trimmed value is not empty,
            // which is the same rule GetParams follows.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND a.oper_date <= @endDate");
            }
            // This is a prefix match, because GetParams appends %.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                // A null area code compares as an empty string.
                fieldsAndwhere.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                // This filters on the item's full class code before it is cut to six characters
                // for grouping, so a short prefix such as "01" takes in every class below it.
                fieldsAndwhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // A setting of "1" means an exact brand match; the default "0" or any other value
                // means a prefix LIKE.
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
            // Leaving sale_way blank or sending "ALL" keeps every sale way.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim())
                && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // A null supply flag is treated as A, in line with the template's CASE.
                fieldsAndwhere.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                fieldsAndwhere.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season compares by equality.
                fieldsAndwhere.Append(" AND  (b.season_no = @season_id)");
            }

            // The grant is written into the SQL text as is, both after = and inside IN(...).
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Every operator id except 1001 is limited by branch below.
            if (currentOperId != "1001")
            {  //普通操作员

                // Outside branch 0000, an empty grant gives "1=2". A header branch sees the
                // branches it heads, plus its own code when its trade_type is '1'. Any other
                // branch sees rows whose first four branch characters equal the grant.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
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

            DataRightType dataClsType; string dataClsCodes;
            var useDataGrant = UsePriceDataAuthorization();
            // The grant lookup always runs, but it filters rows only when data authorization is
            // switched on.
            var existsDataGrant = CheckDataGrant(currentOperId, out dataClsType, out dataClsCodes);
            if (useDataGrant)
            {
                // With authorization on, the lack of any grant adds "1=2" and the report is empty.
                if (existsDataGrant)
                {
                    if (dataClsType == DataRightType.Brand)
                    {
                        //按品牌权限
                        var brand_one_level_flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // dataClsCodes goes straight into IN(...), so it must already be quoted
                        // list text. When the setting is not "1", a one- or two-character prefix
                        // of the brand has to be in that list.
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

            // If no fragment was added, the query runs without a WHERE clause.
            var whereSql = fieldsAndwhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", fieldsAndwhere) : "";


            // The template's only braces are {0}, so Format fills just the filter slot.
            var sql = string.Format(sqlSearch, whereSql);
            return sql;
        }

        /// <summary>
        /// Returns one SqlParameter for each filter GetSqlString added, with % appended where that
        /// filter uses LIKE.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // Start and end dates are passed as trimmed text, and the SQL compares them with
                // oper_date.
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing % here and in the other LIKE values makes each one a prefix match,
                // so "01" matches "0101".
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
                // The value is exact when the setting is "1" and has % appended otherwise, to fit
                // the = or LIKE that GetSqlString chose.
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
                // The trimmed sale-way code is passed as is and is never "ALL" or blank here.
                parameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // There is no % because season uses an exact comparison.
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // The list contains only entries whose placeholders were written, since both methods
            // apply the same tests.
            return parameters;
        }


    }
}
