/*
 * Builds the SQL for a sales profit report that sums quantities, sales amounts, cost and profit
 * per branch area, branch, item class and sale way, and turns the profit into a rate. GetSqlString
 * picks one of two SQL texts, by the wh_flag condition, and fills its {0} slot with a WHERE
 * clause. That clause comes from the user's filters, then from branch-permission rules, then from
 * data-authorization rules. GetParams must supply an @ parameter for every filter that
 * GetSqlString adds, so both methods test the same condition keys in the same way. GetSumSqlString
 * and GetDefaultSort give the totals row expression and the default ordering.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Supplies the SQL text, parameters, totals expression and default sort for
    /// RptProfitAnalysisClassSaleDTO rows through the overrides of BaseReportAppService.
    /// </summary>
    public class RptProfitAnalysisClassSaleNoGroupAppService : BaseReportAppService<RptProfitAnalysisClassSaleDTO>
    {
        /// <summary>
        /// Returns complete SQL text with @ placeholders but no parameter values. Filters and
        /// permission clauses are appended in order to one StringBuilder, and each one starts with
        /// " AND ", so they can simply follow "WHERE 1=1".
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The class levels come from prefixes of b.item_clsno. For "010203" the big class is
            // "01", the mid class is "0102" and the class is "010203". For a three-character code
            // "012" only the big class "01" is filled, and the others become ''. profit_rate is
            // profit divided by sales, so profit 50 on sales 200 gives 0.25, and zero sales gives
            // 0 instead of a division error.
            var sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_bigclsno,t.item_bigclsname, t.item_midclsno,t.item_midclsname,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,pos_ret_qty,pos_ret_amt,pos_send_qty,pos_send_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    item_bigclsno = CASE WHEN LEN(LEFT(b.item_clsno,2)) = 2 THEN  LEFT(b.item_clsno,2) ELSE '' END ,
                    item_bigclsname = CASE WHEN LEN(LEFT(b.item_clsno,2)) = 2 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,2)) ELSE '' END,  
                    item_midclsno = CASE WHEN LEN(LEFT(b.item_clsno,4)) = 4 THEN  LEFT(b.item_clsno,4) ELSE '' END  ,
                    item_midclsname = CASE WHEN LEN(LEFT(b.item_clsno,4)) = 4 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,4)) ELSE '' END,  					
                    item_clsno = CASE WHEN LEN(LEFT(b.item_clsno,6)) = 6 THEN  LEFT(b.item_clsno,6) ELSE '' END ,
                    item_clsname = CASE WHEN LEN(LEFT(b.item_clsno,6)) = 6 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,6)) ELSE '' END ,               
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    isnull(sum(a.pos_ret_qty),0) as pos_ret_qty,   
                    isnull(sum(a.pos_ret_amt),0) as pos_ret_amt,                      
                    isnull(sum(a.pos_send_qty),0) as pos_send_qty,
                    isnull(sum(a.pos_send_amt),0) as pos_send_amt,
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
                    b.item_clsno ,
                    c.item_clsname ,       
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";
            // When wh_flag is "1", the SQL is swapped for GetBranchSql's version. That version
            // uses the same aliases a, b, e and f, so every WHERE fragment below fits either text.
            if (conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1")
            {
                sql = GetBranchSql();
            }
            // This stays empty when no filter or rule applies. Step 191 then drops the WHERE
            // keyword entirely.
            var whereCondition = new StringBuilder();

            // Each filter is added only when its key exists and its value is non-empty after
            // trimming. GetParams repeats these exact tests so that every placeholder here gets a
            // matching parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // The brand_one_level_6bit setting decides between an exact brand match and a
                // prefix LIKE. GetParams reads the same setting to decide whether to append "%".
                var brandOneLevel = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brandOneLevel == "1")
                {
                    whereCondition.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    whereCondition.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // "ALL" or an empty value means no sale-way filter. An item with a NULL item_sup_flag
            // counts as 'A', which matches the ISNULL(b.item_sup_flag, 'A') used for the label in
            // the SELECT.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                whereCondition.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND  (b.season_no = @season_id)");
            }
            // Branch permissions apply to every operator id other than "1001". Each path below
            // that finds an empty grantBranch appends "1=2", which returns no rows.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A branch header sees branches whose branch_header equals
                            // grantBranch, plus the trade_type '1' branch whose number equals
                            // grantBranch. Only the first four characters of a.branch_no are
                            // compared.
                            whereCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // This is not a header branch, so only rows whose first four branch
                            // characters equal grantBranch are kept.
                            whereCondition.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For an area login, grantBranch is used directly as the IN list, and
                        // trade_type '1' branches are then removed.
                        whereCondition.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        whereCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch only has to be non-empty. The rows are limited to
                        // branches whose branch_header is '0000' and whose trade_type is not '1'.
                        whereCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereCondition.Append(" AND 1=2");
                    }
                }
            }
            // 数据权限单独做的处理商品大类0， 商品品牌1
            DataRightType drType = default(DataRightType);
            string otherOperId = default(string);
            var usePriceDataAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant reports whether the operator has a data grant, and outputs the grant
            // type and the code list that goes inside the IN clauses below.
            var usergrant = CheckDataGrant(currentOperId, out drType, out otherOperId);
            // When price data authorization is off, no brand or class restriction is added at all.
            if (usePriceDataAuthorization)
            {
                if (usergrant)
                {
                    if (drType == DataRightType._01)   //品牌
                    {
                        var brandOneLevel = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel == "1")
                        {
                            // otherOperId is inserted as the contents of the IN list. With
                            // one-level brands, the codes must equal item_brand exactly.
                            whereCondition.AppendFormat(" AND (b.item_brand IN({0})) ", otherOperId);
                        }
                        else
                        {
                            // Otherwise a brand matches when either its first two characters or
                            // its first character appears in the list. This lets a list hold one-
                            // or two-character codes.
                            whereCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", otherOperId);
                        }
                    }
                    else if (drType == DataRightType._00)   //大类
                    {
                        // A class grant matches on the first two or the first character of
                        // item_clsno. Grant types other than _00 and _01 add no restriction.
                        whereCondition.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", otherOperId);
                    }
                }
                else
                {
                    // Authorization is on but the operator has no grant, so the query returns no
                    // rows.
                    whereCondition.Append(" AND 1=2");
                }
            }
            // "1=1" lets the collected fragments, which each begin with " AND ", follow WHERE
            // without special handling.
            string whereConditionString = whereCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCondition.ToString()) : "";
            // string.Format treats braces as format items. Any literal brace added to either SQL
            // text would make this call throw a FormatException.
            string finalSql = string.Format(sql, whereConditionString);
            return finalSql;

        }

        /// <summary>
        /// 本报表的行查询，分组的同名报表（RptProfitAnalysisClassSale）用它
        /// </summary>
        internal string RowSql(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The returned text still holds @ placeholders, so it needs the parameters that
            // GetParams builds from the same conditions.
            return GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        /// <summary>
        /// Totals are taken over the report rows. profit_rate is recomputed from the summed profit
        /// and sales, not averaged. Rows with sales 100 and profit 10, and sales 300 and profit 90,
        /// give 100/400 = 0.25, not the average rate of 0.2.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(pos_ret_qty) AS pos_ret_qty,SUM(pos_ret_amt) AS pos_ret_amt,SUM(pos_send_qty) AS pos_send_qty,SUM(pos_send_amt) AS pos_send_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every parameter here mirrors a fragment that GetSqlString appends under the same
            // test. Adding a filter to one method without the other leaves a placeholder
            // undeclared or a parameter unused.
            var sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // Dates are passed as trimmed strings, and the database compares them against
                // a.oper_date.
                sqlParams.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // Fields filtered with LIKE get a trailing "%" for prefix matching, so branch_no
                // "00" becomes "00%".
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
                var brandOneLevel = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brandOneLevel == "1")
                {
                    // When the setting is "1", no "%" is added, matching the "=" comparison that
                    // GetSqlString uses in that case.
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
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // The raw sale-way code is passed, such as 'A', and not the label text that the
                // SELECT produces.
                sqlParams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // The season is compared with "=", so no "%" is appended.
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by big class code, then by mid class code. Any order within a mid
            // class is left to the database.
            return "item_bigclsno,item_midclsno";
        }

        private string GetBranchSql()
        {
            // This version reads sales, returns and giveaways from t_rm_daysum. It takes
            // cost_price from the t_da_jxc_daysum row with the same item and date whose branch_no
            // equals the first four characters of a.branch_no. Rows without such a match drop out
            // of the inner join. The output column names are the same as in the default SQL, so
            // the totals and sort expressions work with either version.
            string sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_bigclsno,t.item_bigclsname, t.item_midclsno,t.item_midclsname,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,pos_ret_qty,pos_ret_amt,pos_send_qty,pos_send_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    item_bigclsno = CASE WHEN LEN(LEFT(b.item_clsno,2)) = 2 THEN  LEFT(b.item_clsno,2) ELSE '' END ,
                    item_bigclsname = CASE WHEN LEN(LEFT(b.item_clsno,2)) = 2 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,2)) ELSE '' END,  
                    item_midclsno = CASE WHEN LEN(LEFT(b.item_clsno,4)) = 4 THEN  LEFT(b.item_clsno,4) ELSE '' END  ,
                    item_midclsname = CASE WHEN LEN(LEFT(b.item_clsno,4)) = 4 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,4)) ELSE '' END,  					
                    item_clsno = CASE WHEN LEN(LEFT(b.item_clsno,6)) = 6 THEN  LEFT(b.item_clsno,6) ELSE '' END ,
                    item_clsname = CASE WHEN LEN(LEFT(b.item_clsno,6)) = 6 THEN dbo.fn_get_cls_name(LEFT(b.item_clsno,6)) ELSE '' END ,               
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS so_qty ,
                    SUM(a.sale_amt - a.ret_amt) AS so_amt ,
                    isnull(sum(a.ret_qty),0) as pos_ret_qty,   
                    isnull(sum(a.ret_amt),0) as pos_ret_amt,                      
                    isnull(sum(a.giv_qty),0) as pos_send_qty,
                    isnull(sum(a.giv_amt),0) as pos_send_amt,
                    SUM(( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_cost_amt ,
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
                    b.item_clsno ,
                    c.item_clsname ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
        ) t   ";

            return sql;
        }
    }
}
