/*
 * Builds the SQL text and parameters for a purchase report grouped by item brand. GetSqlString
 * sums approved purchase-in and return lines per brand from the sheet tables. When a setting
 * allows, it also joins new-item counts and daily sales and profit per brand. It then fills two
 * placeholders with string.Format: one for search filters and permission clauses, one for
 * permission clauses only. GetParams builds the matching SqlParameter list from the same
 * conditions dictionary, so every @name one method adds must be added by the other under the same
 * test. Both methods override members of BasePurchaseReportAppService.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 品牌统计报表
    /// </summary>
    public partial class RptPurchaseItemQueryBrandAppService : BasePurchaseReportAppService<RptPurchaseItemQueryBrandDTO>
    {
        #region override methods

        /// <summary>
        /// Returns SQL with one row per brand found in the purchase summary. A condition counts as
        /// set only when its key is present and its trimmed string is not empty, and GetParams
        /// repeats this exact test for each key.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The setting is read on every call. Only the exact value "1" turns on the two extra
            // joins; any other value gives constant columns instead.
            bool enableDept = _sysSetSrv.GetSystemValByVarId("ixsavel_customize") == "1";

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT a.* ");
            if (enableDept)
            {
                // profit_rate divides profit by sales amount and falls back to 0 when sales are 0.
                // For example, profit 30 on sales 120 gives 0.25.
                strSql.Append(@",ISNULL(b.new_item_qty, 0) AS new_item_qty, ISNULL(c.total_sale_qty, 0) AS total_sale_qty,
ISNULL(c.total_sale_amt, 0) AS total_sale_amt, ISNULL(c.profit_amt, 0) AS profit_amt,
CASE WHEN ISNULL(c.total_sale_amt, 0) <> 0 THEN ISNULL(c.profit_amt, 0) / ISNULL(c.total_sale_amt, 0) ELSE 0 END AS profit_rate ");
            }
            else
            {
                // These constants carry the same column names as the joined branch, so the result
                // set has the same shape whichever way the setting is.
                strSql.Append(@",0 AS new_item_qty, 0.00 AS total_sale_qty, 0.00 AS total_sale_amt, 0.00 AS profit_amt, 0.00 AS profit_rate ");
            }

            // Only approved PI and RO sheets are counted, and RO rows are negated. For example, an
            // RO line with real_qty 3 gives return_qty -3 and lowers sub_qty by 3. sub_amt_tax
            // takes the tax share out of a tax-inclusive price: qty 2 × 11.30 at tax 0.13 gives
            // 22.60 × 0.13 / 1.13 = 2.60. plus_amt is the markup: qty 2 × (15 − 10) = 10. The {0}
            // placeholder gets whereString, so the filters built below reach only this subquery; the
            // permission checks also reach the sales subquery through {1}.
            strSql.Append(@"FROM (
SELECT  t_bd_item_info.item_brand,
        t_bd_item_brand.item_brandname,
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
FROM t_pm_sheet_master c
INNER JOIN t_pm_sheet_detail b ON b.sheet_no = c.sheet_no
LEFT JOIN t_bd_item_info ON t_bd_item_info.item_no = b.item_no
LEFT JOIN t_bd_item_brand ON t_bd_item_brand.item_brand=t_bd_item_info.item_brand
WHERE c.approve_flag = '1'
AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
{0}
GROUP BY t_bd_item_info.item_brand,t_bd_item_brand.item_brandname
) a
");
            // Both joins are LEFT joins keyed on a.item_brand, so they only add columns to brands
            // already in the purchase summary. A brand with sales but no PI or RO lines in the
            // filtered range does not appear at all.
            if (enableDept)
            {
                // Counts item records per brand whose build_date falls in the range. Only the
                // brand and date filters apply here; branch, supplier and permission clauses do
                // not reach this subquery.
                strSql.Append(@"LEFT JOIN (
  SELECT item_brand, COUNT(1) AS new_item_qty
  FROM t_bd_item_info WITH(NOLOCK)
  WHERE 1 = 1
");
                if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND item_brand LIKE @item_brand ");
                }
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND build_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND build_date <= @endDate ");
                }
                strSql.Append(@"GROUP BY item_brand
) b ON a.item_brand = b.item_brand
");
                // Sales come from daily summary rows. Quantity adds POS send quantity but amount
                // does not: so_qty 5, pos_qty 10, pos_ret_qty 2 and pos_send_qty 1 give 14.
                // profit_amt is that amount minus avg_cost_amt.
                strSql.Append(@"LEFT JOIN (
  SELECT b.item_brand,
  SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS total_sale_qty,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS total_sale_amt,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt - a.avg_cost_amt) AS profit_amt
  FROM t_da_jxc_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
  WHERE 1 = 1
");
                if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND b.item_brand LIKE @item_brand ");
                }
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND b.item_clsno LIKE @item_clsno ");
                }
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND a.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND a.branch_no LIKE @branch_no ");
                }
                if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND b.item_no LIKE @item_no ");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    // Here the supplier condition matches the item's main_supcust, while the
                    // purchase subquery matches the sheet's supcust_no.
                    strSql.Append("AND b.main_supcust = @supcust_no ");
                }
                if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
                }
                if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND b.season_no = @season_id ");
                }
                if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                {
                    // The pricefea_id condition binds a parameter named @price_property, and
                    // GetParams adds it under that name.
                    strSql.Append("AND b.price_property = @price_property ");
                }
                if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                {
                    strSql.Append("AND b.age_id = @age_id ");
                }
                // {1} receives salesAuthString, whose clauses use a.branch_no and b.item_brand or
                // b.item_clsno, the aliases of this subquery. When the setting is off, the text
                // holds no {1}, and string.Format ignores the unused argument.
                strSql.Append("{1} ");
                strSql.Append(@"GROUP BY b.item_brand
) c ON a.item_brand = c.item_brand
");
            }

            // whereString fills {0} and refers to the aliases c and t_bd_item_info of the purchase
            // subquery. salesAuthString only ever receives permission clauses, which is why the
            // sales join writes its own search filters inline above.
            StringBuilder whereString = new StringBuilder();
            StringBuilder salesAuthString = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // sheet_type is matched exactly against trans_no. Because the subquery keeps only
                // PI and RO, any other value returns no rows.
                whereString.Append(" AND c.trans_no =@sheet_type");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND c.supcust_no = @supcust_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND c.order_man LIKE @order_man");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose first four branch characters appear among branches whose
                // class code starts with the given prefix.
                whereString.Append(" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_bd_item_info.season_no = @season_id");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_bd_item_info.price_property = @price_property");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_bd_item_info.age_id = @age_id");
            }
            // The returned text is inserted as it is into IN (...) below, so it has to be a ready
            // SQL value list.
            string auth_branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction at all. Any other operator with an empty
            // grant gets "1=2" in both subqueries, so the report comes back empty rather than
            // unrestricted.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(auth_branch))
                {
                    whereString.Append(" AND left(c.branch_no,4) IN(" + auth_branch + ")");
                    salesAuthString.Append(" AND left(a.branch_no,4) IN(" + auth_branch + ")");
                }
                else
                {
                    whereString.Append(" AND 1=2");
                    salesAuthString.Append(" AND 1=2");
                }
            }

            //使用价格数据权限
            DataRightType dataAuth = new DataRightType();
            // Like auth_branch, auth_data is inserted verbatim into the IN lists below.
            string auth_data = "";
            bool priceDataAuth = this.UsePriceDataAuthorization();
            // CheckDataGrant runs even when price-data authorization is off. Its result only
            // counts when priceDataAuth is true.
            bool hasPriceDataAuth = this.CheckDataGrant(currentOperId, out dataAuth, out auth_data);
            // With price authorization off, no brand or category clause is added even if the
            // operator holds a grant. With it on but no grant, "1=2" empties both subqueries.
            if (priceDataAuth)
            {
                if (hasPriceDataAuth)
                {
                    if (dataAuth == DataRightType.Brand)
                    {
                        // With "1", brand codes must match exactly. Otherwise a brand passes when
                        // its first one or two characters match. For example, auth_data '01'
                        // admits brand 0105 through its two-character prefix. "0" is the value
                        // used when the setting is absent.
                        string value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (value == "1")
                        {
                            whereString.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", auth_data);
                            salesAuthString.AppendFormat(" AND (b.item_brand IN({0})) ", auth_data);
                        }
                        else
                        {
                            whereString.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", auth_data);
                            salesAuthString.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", auth_data);
                        }
                    }
                    else if (dataAuth == DataRightType.Category)
                    {
                        // Category grants use the same one-or-two-character prefix rule on
                        // item_clsno, regardless of the brand setting. A DataRightType other than
                        // Brand or Category adds no clause.
                        whereString.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", auth_data);
                        salesAuthString.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", auth_data);
                    }
                }
                else
                {
                    whereString.Append(" AND 1=2 ");
                    salesAuthString.Append(" AND 1=2 ");
                }
            }

            // string.Format fills {0} and {1}, so any literal brace added to strSql would have to be
            // doubled.
            return string.Format(strSql.ToString(), whereString.ToString(), salesAuthString.ToString());
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The 1900 fallback is used only when non-empty text converts to a null date.
                DateTime? dtStart = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtStart != null)
                    beginDate = (DateTime)dtStart;
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEnd != null)
                {
                    // If the end date is today or later and time is supplied, the bound is time
                    // itself, which excludes rows stamped after it. An earlier end date is
                    // stretched to 23:59:59 of that day so the whole day is included. The 9999
                    // default remains when conversion yields null.
                    if (DateTime.Compare((DateTime)dtEnd, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)dtEnd).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns LIKE into a prefix match, so "01" becomes "01%". item_no,
                // order_man, item_clsno, item_brand and branch_area follow the same rule.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // sheet_type, season_id, pricefea_id and age_id are compared with = in the SQL, so
                // they get no wildcard.
                parms.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut down to the text between
                // them, so "[S001]Supplier" becomes "S001". Any other value is bound whole after
                // trimming.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parms.Add(new SqlParameter("@supcust_no", supcust_no));
                }
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                // The key pricefea_id is bound as @price_property to match the name used in the
                // SQL text.
                parms.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            // Parameters are matched by name, so the order of the list does not matter.
            return parms;
        }

        #endregion

        #region protected override string GetDefaultSort()

        #endregion

    }
}
