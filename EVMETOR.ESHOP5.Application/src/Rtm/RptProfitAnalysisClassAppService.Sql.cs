/*
 * Builds the SQL text and parameters for a gross-profit report that totals sales quantity, sales
 * amount, cost, profit and profit rate per store area, store, six-character item class and sale
 * way. GetSqlString picks a query template, builds a WHERE clause from the user's filters, branch
 * permissions and item/brand data rights, and inserts it at the template's {0}. GetParams repeats
 * the same filter tests, so it supplies a parameter for exactly the placeholders the WHERE clause
 * uses. GetGroupByFields and GetDefaultSort give the base report class branch_no for grouping and
 * default ordering.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 毛利分析查询(按分类)
    /// </summary>
    public partial class RptProfitAnalysisClassAppService : BaseGroupReportAppService<RptProfitAnalysisClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, 
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Quantity is sold minus returned plus pos_send_qty, and cost is that quantity times
            // cost_price; e.g. pos_qty 10, pos_ret_qty 2, pos_send_qty 1 gives 9, at cost_price 3
            // a cost of 27, and with pos_amt 100 and pos_ret_amt 20 a so_amt of 80 and profit of
            // 53. The join keeps only classes of length 6 or more, so LEFT(...,6) is always a full
            // prefix. A null item_sup_flag counts as 'A'. profit_rate is 0 when so_amt is 0, which
            // avoids dividing by zero.
            string sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                     LEFT(b.item_clsno,6) AS item_clsno ,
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

      
            // The WHERE text built below still goes into the replacement template's {0} and refers
            // to the aliases a, b, e and f.
            if (conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1")
            {
                sql = GetBranchSql();
            }
            // Every clause starts with " AND " so it can follow the "WHERE 1=1" added at the end.
            StringBuilder wherestr = new StringBuilder();
            // A missing key, a null token or a blank value adds no filter; the date range is
            // inclusive at both ends.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                wherestr.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                wherestr.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // GetParams adds a trailing "%" to this value, so "01" matches every branch number
                // starting with 01.
                wherestr.Append($" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                // ISNULL turns a null area code into an empty string before the LIKE test.
                wherestr.Append($" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                wherestr.Append($" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                wherestr.Append($" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // When the setting is "1" the brand must match exactly; otherwise it is a prefix
                // match. GetParams reads the same setting to decide whether to append "%", so both
                // places must agree.
                var brand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand == "1")
                {
                    wherestr.Append($" AND b.item_brand = @item_brand");
                }
                else
                {
                    wherestr.Append($" AND b.item_brand LIKE @item_brand");
                }
                
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                wherestr.Append($" AND b.main_supcust LIKE @supcust_no");
            }
            // "ALL" means no sale-way filter, and GetParams skips the parameter in the same case.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Rows with no flag are treated as 'A', matching how the SELECT labels them.
                wherestr.Append($" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                wherestr.Append($" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season must match exactly, while year is a prefix match.
                wherestr.Append($" AND  (b.season_no = @season_id)");
            }

            //增加权限
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                // For a login at a specific branch, grantBranch is written straight into the SQL.
                // A header branch sees the branches under it plus the branch itself when its
                // trade_type is '1'. Any other branch sees only numbers whose first four
                // characters equal grantBranch.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            wherestr.Append($" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {grantBranch} or (trade_type = '1' and branch_no ={grantBranch}) )");
                        }
                        else
                        {
                            wherestr.Append($" AND left(a.branch_no,4)={grantBranch}");
                        }
                    }
                    else
                    {
                        // With no granted branch the always-false test returns an empty report
                        // instead of an error.
                        wherestr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // An area login at "0000" sees the granted branch list, minus branches
                        // with trade_type '1'.
                        wherestr.Append($" AND left(a.branch_no,4) IN({grantBranch})");
                        wherestr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        wherestr.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A head-office login that is not an area login uses grantBranch only as
                        // an on/off check. It excludes branches whose header is not "0000" and
                        // branches with trade_type '1'.
                        wherestr.Append($" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        wherestr.Append(" AND 1=2");
                    }
                }
            }

            //增加进销编码/品牌数据权限控制
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType type;
            string dataId;
            // Both checks run before the branch test. type and dataId are used only when the price
            // data authorization is on and the grant check succeeds.
            bool isUsePriceDataAuth = UsePriceDataAuthorization();
            bool checkDataGrant = CheckDataGrant(currentOperId, out type, out dataId);
            if (isUsePriceDataAuth)
            {
                //启用进销编码/品牌数据权限控制
                if (checkDataGrant)
                {
                    if (type == Domain.Admin.Contract.DataRightType.Item_Brand)
                    {
                        var brand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand == "1")
                        {
                            // dataId is inserted verbatim as the IN list. The exact brand is used
                            // when brands are single-level six-character codes.
                            wherestr.AppendFormat(" AND (b.item_brand IN({0})) ", dataId);
                        }
                        else
                        {
                            // Otherwise a brand passes if its first one or two characters are in
                            // the granted list.
                            wherestr.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataId);
                        }
                        
                    }
                    else if (type == Domain.Admin.Contract.DataRightType.Item_Cls)
                    {
                        // A class passes if its first one or two characters are in the granted
                        // list.
                        wherestr.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataId);
                    }
                }
                else
                {
                    //进销编码/品牌数据权限控制：当前用户没有任何数据权限
                    wherestr.Append(" AND 1=2");
                }
            }

            //动态过滤条件语句
            string filterCondition = wherestr.Length > 0 ? string.Format(" WHERE 1=1 {0}",wherestr.ToString()) : "";
            // The template must contain no braces other than {0}, or string.Format throws. With no
            // clauses the filter text is empty, so the query has no WHERE.
            string sqlText = string.Format(sql, filterCondition);
            return sqlText;
        }

        /// <summary>
        /// Values are trimmed. Prefix filters get a trailing "%", so " 01 " becomes "01%". Exact
        /// filters (dates, season, sale way, brand in exact mode) are passed as trimmed strings.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The branch filter is a LIKE test in the SQL, so the "%" makes it a prefix match.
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
                var brand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand == "1")
                {
                    // Exact mode, matching the "=" comparison GetSqlString chose from the same
                    // setting.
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
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Only added when the SQL contains @sale_way, that is, when the value is not blank
                // and not "ALL".
                parameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return parameters;
        }

        /// <summary>
        /// Rows are grouped by the branch_no column of the result set.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            var groupByFields = new List<string>() { "branch_no" };
            return groupByFields;
        }

        /// <summary>
        /// When no sort is requested, rows are ordered by branch number.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";//默认按门店编号排序
        }
    }
}
