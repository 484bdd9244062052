/*
 * Builds the SQL text and parameter list for a profit report that sums daily sales rows by branch
 * area, branch, the first four characters of the item class, and a sale-way label. GetSqlString
 * takes a SQL template with a {0} slot, adds optional filter clauses, operator branch scope and
 * data-authorization limits, then fills the slot with a WHERE clause. GetParams must supply a
 * parameter for every @name that GetSqlString writes. Both methods therefore use the same key
 * checks: the key is present, its value is non-blank after trimming, and for sale_way it is not
 * "ALL". Both also read the same brand setting.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptProfitAnalysisMidClassNoGroupAppService : BaseReportAppService<RptProfitAnalysisClassDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Example of the totals: pos_qty 10, pos_ret_qty 2, pos_send_qty 1 give so_qty 9; at
            // cost_price 3 that is avg_cost_amt 27; pos_amt 100 minus pos_ret_amt 20 gives so_amt
            // 80 and avg_profit_amt 53. Sent quantity adds to quantity and cost but not to amount.
            // profit_rate is 53/80; when so_amt is 0 it is 0. LEN(item_clsno)>=4 keeps only
            // classes with a full four-character prefix. A null item_sup_flag is grouped as 'A'.
            string sqlFormat = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    LEFT(b.item_clsno,4) AS item_clsno ,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,4)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno and LEN(c.item_clsno)>=4  
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no    
                    INNER JOIN t_bd_branch_area f on f.branch_clsno = e.branch_clsno                            
          {0}
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    LEFT(b.item_clsno,4),     
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";
            // When wh_flag is "1", the template comes from GetBranchSql instead. That template
            // still goes through string.Format below, so it needs the {0} slot and the aliases a,
            // b, e and f that the filter clauses use.
            if (conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1")
            {
                sqlFormat = GetBranchSql();
            }

            var sb = new StringBuilder();
            // Each clause starts with " AND" so that the WHERE 1=1 prefix added at the end can
            // join any subset of them. Values stay in parameters filled by GetParams, which adds
            // "%" to the LIKE keys.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // The brand_one_level_6bit setting picks exact or prefix matching on brand.
                // GetParams reads the same setting to decide whether to append "%", so the two
                // branches must stay paired.
                var z = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (z == "1")
                {
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // A sale_way of "ALL" adds no filter. A null item_sup_flag matches only 'A', the same
            // default the SELECT's CASE uses.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                sb.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND  (b.season_no = @season_id)");
            }
            // Operator "1001" gets no branch restriction. For any other operator, an empty
            // grantBranch adds "AND 1=2", so the report returns no rows. grantBranch is written
            // into the SQL text as-is rather than passed as a parameter, so it must already be in
            // a form the comparison accepts.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a header branch, the first four characters of branch_no must name a
                        // branch whose branch_header is grantBranch, or grantBranch itself when
                        // its trade_type is '1'. Other branches must match grantBranch exactly.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sb.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // In this case grantBranch is only checked for being non-empty. The filter
                    // keeps branches whose branch_header is '0000' and whose trade_type is not
                    // '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }
            DataRightType dataRightType;
            string dataRightsArr;
            // This block applies only when price data authorization is on. An operator with no
            // data right then sees nothing. dataRightsArr is written twice into IN({0}) lists.
            // Brand rights match exactly when brand_one_level_6bit is "1", otherwise by the first
            // two or first one characters; item-class rights match by the first two or first one
            // characters. Any other DataRightType adds no filter.
            var isPriceDataAuthorization = UsePriceDataAuthorization();
            var hasDataRight = CheckDataGrant(currentOperId, out dataRightType, out dataRightsArr);
            if (isPriceDataAuthorization)
            {
                if (hasDataRight)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        var brandSetVal = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandSetVal == "1")
                        {
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightsArr);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightsArr);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClass)
                    {
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightsArr);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");//没有任何数据授权，可以直接不查询数据
                }
            }
            // With no clauses, the slot becomes empty and the query has no WHERE clause at all.
            string str = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sqlString = string.Format(sqlFormat, str);
            return sqlString;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = default(DateTime?))
        {
            var sqlParameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                sqlParameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                sqlParameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // A prefix match gets a trailing "%"; for example, branch_no " 01 " becomes "01%"
                // for the LIKE. beginDate, endDate, sale_way, season_id, and item_brand under
                // setting "1" are passed without "%" because their clauses use comparison or "=".
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // This reads the same setting as GetSqlString: "1" means the "=" clause and a bare
                // value, anything else means LIKE with "%" appended.
                var x = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (x == "1")
                {
                    sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sqlParameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            // The "ALL" exclusion must mirror GetSqlString, which writes no @sale_way in that
            // case.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                sqlParameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                sqlParameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                sqlParameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return sqlParameters;
        }

    }
}
