/*
 * Builds the SQL and its parameters for a profit-analysis report that sums sales, cost and profit
 * per branch, four-character item-class prefix and sale-way label, by overriding hooks of
 * BaseGroupReportAppService. GetSqlString picks one of two base queries and fills its {0} slot
 * with a WHERE clause built from the filter conditions, the operator's branch rights and the item
 * data rights. GetParams must add a SqlParameter for exactly the conditions that GetSqlString
 * turned into placeholders, using the same empty and "ALL" tests, so the two methods have to
 * change together. GetSumSqlString and GetSumDictionary describe the totals, recomputing
 * profit_rate from summed amounts.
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
    public partial class RptProfitAnalysisMidClassAppService : BaseGroupReportAppService<RptProfitAnalysisClassDTO>
    {
        /// <summary>
        /// Returns the finished SQL text. A condition adds a filter only when its key exists and
        /// its trimmed value is non-empty; the current operator, branch and area inputs drive the
        /// branch-rights filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query groups daily stock-summary rows. Example: pos_qty 10, pos_ret_qty 2,
            // pos_send_qty 1 gives so_qty 9; pos_amt 100 minus pos_ret_amt 20 gives so_amt 80;
            // cost_price 5 gives avg_cost_amt 45 and avg_profit_amt 35, so profit_rate is 35/80 =
            // 0.4375. Rows whose three quantities are all zero, and classes shorter than four
            // characters, drop out through the joins. A null item_sup_flag is labelled as 'A'.
            string BaseSql = @"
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
            // When wh_flag is "1" the base query is swapped. Both queries use aliases a, b, e and
            // f, so every filter appended below works with either one.
            if (conditions.ContainsKey("wh_flag") && conditions["wh_flag"].ToObject<string>() == "1")
            {
                BaseSql = GetBranchSql();
            }
            // Each fragment starts with " AND" so the set can follow "WHERE 1=1" in any
            // combination.
            var sb = new StringBuilder();

            // Both date bounds are inclusive and are passed as strings.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate");
            }

            // LIKE filters here get a trailing % in GetParams, making them prefix matches; for
            // example branch_no "01" matches branch "0101".
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND e.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // The same system setting is read again in GetParams to decide whether "%" is
                // appended. When it is "1" the brand must match exactly; otherwise it is a prefix
                // match.
                var sSetOne = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (sSetOne == "1")
                {
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }
            }

            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            // A sale_way of "ALL" means no sale-way filter. The parameter is added under the same
            // test in GetParams.
            if (conditions.ContainsKey("sale_way") && !String.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // A null item_sup_flag counts as 'A', matching the ISNULL default used in the
                // query's CASE label.
                sb.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }

            if (conditions.ContainsKey("year_no") && !String.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND  (b.year_no like @year_no)");
            }

            if (conditions.ContainsKey("season_id") && !String.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season is matched exactly; no wildcard is added to its parameter.
                sb.Append(" AND  (b.season_no = @season_id)");
            }
            //过滤权限
            var branchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Branch rights are skipped for operator "1001". In the other cases the value from
            // GetGrantBranch is written straight into the SQL text, and the branch is compared by
            // the first four characters of a.branch_no. An empty value appends "1=2", which
            // returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchSql))
                    {
                        // For a branch where IsBranchHeader holds, the allowed set is every branch
                        // whose branch_header equals the granted value, plus the trade_type '1'
                        // branch whose branch_no equals it.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append($" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {branchSql} or (trade_type = '1' and branch_no ={branchSql}) )");
                        }
                        else
                        {
                            sb.Append($" AND left(a.branch_no,4)={branchSql}");
                        }
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else
                {
                    // For an area login under "0000", the granted value is used as an IN list.
                    // Branches with trade_type '1' are then removed from it.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(branchSql))
                        {
                            sb.Append($" AND left(a.branch_no,4) IN({branchSql})");
                            sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000")
                    {
                        // For "0000" without area login, the granted value is only checked for
                        // being non-empty. Branches with a header other than '0000' and branches
                        // with trade_type '1' are excluded.
                        if (!string.IsNullOrEmpty(branchSql))
                        {
                            sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }
                    }
                }
            }
            //过滤商品
            var dataRightType = DataRightType.Brand;
            string valuesStr;
            // Item data rights apply only when price data authorization is on. CheckDataGrant
            // returns the right type and valuesStr, which is placed inside IN(...) as SQL text.
            bool hasOpenedPriceAuthor = UsePriceDataAuthorization();
            bool hasItemClsRight = CheckDataGrant(currentOperId, out dataRightType, out valuesStr);
            if (hasOpenedPriceAuthor)
            {
                if (hasItemClsRight)
                {
                    // Brand rights compare the first one or two characters of the brand, unless
                    // the brand setting is "1", in which case the whole brand must be in the list.
                    if (dataRightType == DataRightType.Brand)
                    {
                        var sSetOne = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (sSetOne == "1")
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", valuesStr);
                        else
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", valuesStr);
                    }
                    else if(dataRightType == DataRightType.ItemCls)
                    {
                        // Item-class rights compare the first one or two characters of the class
                        // number. A right type other than Brand or ItemCls adds no item filter.
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", valuesStr);
                    }
                }
                else
                {
                    // With authorization on but no grant, "1=2" hides every row.
                    sb.Append(" AND 1=2");
                }
            }

            // With no fragments, {0} becomes empty and the query runs unfiltered. Example: only
            // beginDate gives " WHERE 1=1  AND a.oper_date >= @beginDate".
            var whereSql = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            var strSql2 = string.Format(BaseSql, whereSql);
            return strSql2;
        }

        protected override string GetSumSqlString()
        {
            // Totals sum the grouped columns and divide summed profit by summed amount. Example:
            // rows (so_amt 80, profit 35) and (20, -5) give 30/100 = 0.3, not the average of the
            // two row rates. A zero total amount yields 0.
            const string strSumSql = @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate";
            return strSumSql;
        }
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Each column of the total row has an entry here. profit_rate uses SumType.ByTheMethod
            // with an iif expression that mirrors the SQL total: SUM(avg_profit_amt)/SUM(so_amt),
            // or 0 when the amount total is 0.
            var strSumSql = new Dictionary<string, SumExpression>
            {
                {"so_qty", new SumExpression("SUM(so_qty)")},
                {"so_amt", new SumExpression("SUM(so_amt)")},
                {"avg_cost_amt", new SumExpression("SUM(avg_cost_amt)")},
                {"avg_profit_amt", new SumExpression("SUM(avg_profit_amt)")},
                {"profit_rate", new SumExpression(SumType.ByTheMethod,"iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))")}
            };
            return strSumSql;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Values are trimmed before they are passed. Every name added here must match a
            // placeholder that GetSqlString appended under the same condition test.
            var p = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                p.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                p.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // Appending "%" turns the matching LIKE in GetSqlString into a prefix match. The
                // same applies to the other "%" parameters below.
                p.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                p.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                p.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                p.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                var sSetOne = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (sSetOne == "1")
                {
                    p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    // Without the "1" brand setting the brand is a prefix, matching the LIKE form
                    // chosen in GetSqlString.
                    p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                p.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !String.IsNullOrEmpty(conditions["sale_way"].ToObject<string>()?.Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                p.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !String.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                p.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !String.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season is passed without "%" because GetSqlString compares it with "=".
                p.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return p;
        }

        protected override List<string> GetGroupByFields()
        {
            // The report groups by branch_no only.
            var eList = new List<string> {"branch_no"};
            return eList;
        }

        protected override string GetDefaultSort()
        {
            // Rows are sorted by branch_no when no other sort is given.
            return "branch_no";
        }
        private string GetBranchSql()
        {
            // Base query used when wh_flag is "1". Quantities and amounts come from the retail
            // daily summary (sale_qty - ret_qty + giv_qty, and sale_amt - ret_amt). cost_price
            // comes from the stock-summary row with the same item and date whose branch_no equals
            // the first four characters of the retail branch. Retail rows with no such
            // stock-summary row drop out of the inner join.
            const string BaseSql = @"SELECT  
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
                    SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS so_qty,
                    SUM(a.sale_amt - a.ret_amt) AS so_amt,
                    SUM(( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_cost_amt,
                    SUM(a.sale_amt - a.ret_amt - ( a.sale_qty - a.ret_qty + a.giv_qty ) * x.cost_price) AS avg_profit_amt
          FROM      t_rm_daysum a
                    INNER JOIN t_da_jxc_daysum x ON a.item_no = x.item_no AND a.oper_date = x.oper_date AND LEFT(a.branch_no, 4) = x.branch_no
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.sale_qty <> 0 OR a.ret_qty <> 0 OR a.giv_qty <> 0 )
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
            return BaseSql;
        }
    }
}
