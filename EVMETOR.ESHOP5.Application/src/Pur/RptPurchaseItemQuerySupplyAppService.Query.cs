/*
 * Builds the SQL text for a per-supplier purchase summary that totals approved purchase-in (PI)
 * and return (RO) sheet lines, optionally joined to new-item counts and sales figures.
 * GetSqlString assembles the query in stages: a fixed inner aggregate grouped by supplier,
 * optional LEFT JOINs when the ixsavel_customize setting is "1", and then two separate filter
 * strings built from the request conditions, operator branch grants and brand or category data
 * rights. Those filter strings are inserted last through the string.Format placeholders {0} and
 * {1}, so the query text must keep exactly those placeholders and no other braces. Named
 * parameters such as @beginDate appear only in the text; no values are bound here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptPurchaseItemQuerySupplyAppService : BasePurchaseReportAppService<RptPurchaseItemQuerySupplyDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown only to branch 0000 or to branches for which
            // GetIsSupVisible returns "1". Every other branch sees '****' in sup_name, through the
            // AppendFormat argument below.
            bool isSupVisible = false;
            EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService objbranch = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService();
            if (currentBranchNo == "0000" || objbranch.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }
            // With ixsavel_customize = "1" the report adds new-item and sales columns from two
            // LEFT JOINs. Otherwise the same five columns are emitted as constant zeros, so the
            // result shape stays identical either way.
            bool isIxsavel = (_sysSetSrv.GetSystemValByVarId("ixsavel_customize", null) == "1");
            StringBuilder sqlString = new StringBuilder();
            sqlString.Append(@"SELECT a.* ");
            if (isIxsavel)
            {
                // profit_rate is a ratio, not a percentage: profit 20 on sales 100 gives 0.2. Zero
                // sales yields 0 instead of a division error, and ISNULL keeps suppliers with no
                // matching rows in b or c at 0.
                sqlString.Append(@",ISNULL(b.new_item_qty, 0) AS new_item_qty, ISNULL(c.total_sale_qty, 0) AS total_sale_qty,
ISNULL(c.total_sale_amt, 0) AS total_sale_amt, ISNULL(c.profit_amt, 0) AS profit_amt,
CASE WHEN ISNULL(c.total_sale_amt, 0) <> 0 THEN ISNULL(c.profit_amt, 0) / ISNULL(c.total_sale_amt, 0) ELSE 0 END AS profit_rate ");
            }
            else
            {
                sqlString.Append(@",0 AS new_item_qty, 0.00 AS total_sale_qty, 0.00 AS total_sale_amt, 0.00 AS profit_amt, 0.00 AS profit_rate ");
            }
            // AppendFormat consumes {0} for the supplier-name expression and turns the doubled
            // {{0}} into a literal {0}, which the final string.Format fills with the purchase
            // filters. Only approved PI and RO sheets pass the WHERE, so every ELSE branch on
            // trans_no means RO. Returns are negated (an RO quantity of 5 becomes a return_qty of
            // -5). sub_amt_tax takes the tax share of a tax-inclusive line: quantity 1 at 113 with
            // tax 0.13 gives 113*0.13/1.13 = 13.
            sqlString.AppendFormat(@"FROM (
SELECT  a.supcust_no,
        {0} as sup_name,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty ELSE 0 END) * -1 AS return_qty ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty * valid_price ELSE 0 END) AS pi_amt ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty * valid_price ELSE 0 END) * -1 AS return_amt ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.send_qty ELSE -b.send_qty END) AS give_qty ,
        SUM(CASE WHEN c.trans_no = 'PI' THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax ) * -1
                 ELSE 0
            END) AS sub_amt_tax ,
        SUM(CASE WHEN c.trans_no = 'PI'
                 THEN b.real_qty * ( b.sale_price - b.valid_price )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * ( b.sale_price - b.valid_price ) * -1
                 ELSE 0
            END) AS plus_amt ,
        ( SUM(CASE c.trans_no
                WHEN 'PI' THEN ISNULL(b.real_qty, 0)
                ELSE -ISNULL(b.real_qty, 0)
              END) + SUM(CASE c.trans_no
                           WHEN 'PI' THEN ISNULL(b.send_qty, 0)
                           ELSE -ISNULL(b.send_qty, 0)
                         END) ) AS sub_qty ,
        SUM(( CASE c.trans_no
                WHEN 'PI' THEN b.real_qty
                ELSE -b.real_qty
              END ) * b.valid_price) AS sub_amt ,
        SUM(( CASE c.trans_no
                WHEN 'PI' THEN b.real_qty
                ELSE -b.real_qty
              END ) * b.sale_price) AS sale_amt
FROM t_bd_supcust_info a 
INNER JOIN t_pm_sheet_master c ON a.supcust_no = c.supcust_no
INNER JOIN t_pm_sheet_detail b ON b.sheet_no = c.sheet_no
LEFT JOIN t_bd_item_info ON t_bd_item_info.item_no = b.item_no
WHERE c.approve_flag = '1'
AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
{{0}}
GROUP BY a.supcust_no,a.sup_name
)a
", (isSupVisible == true) ? "a.sup_name" : @"'****'");
            // Counts new items per supplier through main_supcust, limited only by supplier and
            // build_date. Item, branch and data-right filters are not applied to this count.
            if (isIxsavel)
            {
                sqlString.Append(@"LEFT JOIN (
  SELECT main_supcust, COUNT(1) AS new_item_qty
  FROM t_bd_item_info WITH(NOLOCK)
  WHERE 1 = 1
");
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND main_supcust = @supcust_no ");
                }
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND build_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND build_date <= @endDate ");
                }
                sqlString.Append(@"GROUP BY main_supcust
) b ON a.supcust_no = b.main_supcust
");
                // Sales come from the daily summaries and are attributed to a supplier through the
                // item's main_supcust, not through purchase sheets. Because the outer query is
                // driven by the purchase aggregate, a supplier's sales appear only if it also has
                // qualifying purchase lines.
                sqlString.Append(@"LEFT JOIN (
  SELECT b.main_supcust,
  SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS total_sale_qty,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS total_sale_amt,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt - a.avg_cost_amt) AS profit_amt
  FROM t_da_jxc_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
  WHERE 1 = 1
");
                if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND b.item_brand LIKE @item_brand ");
                }
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND b.item_clsno LIKE @item_clsno ");
                }
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND a.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND a.branch_no LIKE @branch_no ");
                }
                if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND b.item_no LIKE @item_no ");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND b.main_supcust = @supcust_no ");
                }
                if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
                }
                if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND b.season_no = @season_id ");
                }
                if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND b.price_property = @price_property ");
                }
                if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                {
                    sqlString.Append(@"AND b.age_id = @age_id ");
                }
                // {1} receives saleRightStr, which refers to this subquery's aliases, a for the
                // daily summary and b for item info, not to the purchase query's aliases.
                sqlString.Append(@"{1}
GROUP BY b.main_supcust
) c ON a.supcust_no = c.main_supcust
");
            }
            // Two filter strings are needed because the purchase query (c and t_bd_item_info) and
            // the sales subquery (a and b) name the same columns differently. saleRightStr carries
            // only branch grants and data rights, because the request filters for sales were
            // written inline above.
            StringBuilder conditionStr = new StringBuilder();
            StringBuilder saleRightStr = new StringBuilder();
            // Each filter is added only when its key exists and its trimmed value is non-empty, so
            // blank or whitespace-only inputs mean no restriction.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE matches the bound value as a pattern. A value without wildcards behaves as
                // equality.
                conditionStr.Append(@" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // t_bd_item_info is LEFT JOINed, so any filter on its columns drops purchase lines
                // whose item has no item-info row.
                conditionStr.Append(@" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // Restricting to a single type leaves the other type's columns at zero, for
                // example pi_qty and pi_amt when only RO is selected.
                conditionStr.Append(@" AND c.trans_no =@sheet_type");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND c.supcust_no = @supcust_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND c.order_man LIKE @order_man");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the sheet's branch number are compared with
                // the branch list. The grant filter below uses the same prefix rule.
                conditionStr.Append(@" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND t_bd_item_info.season_no = @season_id");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND t_bd_item_info.price_property = @price_property");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                conditionStr.Append(@" AND t_bd_item_info.age_id = @age_id");
            }
            // Operator 1001 skips branch grants entirely. For any other operator, grantBranch is
            // concatenated into IN(...) as raw SQL text, and an empty grant list adds 1=2, which
            // returns no rows rather than all rows.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(grantBranch))
                {
                    conditionStr.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                    saleRightStr.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                }
                else
                {
                    conditionStr.Append(" AND 1=2");
                    saleRightStr.Append(" AND 1=2");
                }
            }

            //是否数据授权过滤
            DataRightType dataRight = default(DataRightType);
            string dataGrantRange = null;
            // CheckDataGrant runs even when price data authorization is off, but its result is
            // used only when authorization is on. With authorization off, no brand or category
            // restriction is applied.
            bool isPriceDataAuth = UsePriceDataAuthorization();
            bool isDataGrant = CheckDataGrant(currentOperId, out dataRight, out dataGrantRange);
            if (isPriceDataAuth)
            {
                // A grant whose right type is neither 品牌 nor 类别 appends nothing, so such an
                // operator sees all brands and categories.
                if (isDataGrant)
                {
                    if (dataRight == DataRightType.品牌)
                    {
                        // With brand_one_level_6bit = "1" brands must match the granted codes
                        // exactly. Otherwise a brand passes when its first two or first one
                        // characters are in the range: brand 0512 passes a grant of '05' or of
                        // '0'. dataGrantRange is inserted verbatim as SQL.
                        string brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel == "1")
                        {
                            conditionStr.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataGrantRange);
                            saleRightStr.AppendFormat(" AND (b.item_brand IN({0})) ", dataGrantRange);
                        }
                        else
                        {
                            conditionStr.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataGrantRange);
                            saleRightStr.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataGrantRange);
                        }
                    }
                    else if (dataRight == DataRightType.类别)
                    {
                        // Categories always use the two-or-one-character prefix rule, so a grant
                        // of '1' admits class 1203 as well as 1.
                        conditionStr.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataGrantRange);
                        saleRightStr.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataGrantRange);
                    }
                }
                else
                {
                    conditionStr.Append(" AND 1=2");// 没授权范围时，不返回任何数据
                    saleRightStr.Append(" AND 1=2");
                }
            }
            // string.Format fills {0} and {1}. When ixsavel is off the text has no {1} and the
            // extra argument is ignored. Braces inside the filter arguments are not parsed, but a
            // stray brace in the query text itself would throw FormatException.
            return string.Format(sqlString.ToString(), conditionStr.ToString(), saleRightStr.ToString());
        }

        /// <summary>
        /// When names are masked every row's sup_name is '****', so sorting on it gives no supplier
        /// order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sup_name";
        }
    }

}
