/*
 * Builds the SQL text and parameters for a purchase report that totals approved PI and RO sheet
 * lines per item class, with RO quantities and amounts negated. GetSqlString builds the query with
 * two format slots: {0} takes purchase filters and rights, and {1} takes rights for the sales
 * join. When a system value allows it, new-item counts and sales and profit totals are also
 * joined. GetParams builds SqlParameter objects from the same condition keys, so each name the SQL
 * references must be added there under the same condition. checkSupplyNo tests whether a supplier
 * row with a given flag exists.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Linq.Expressions;



namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 供应商中类统计
    /// </summary>
    public partial class RptPurchaseItemQueryClassAppService : BasePurchaseReportAppService<RptPurchaseItemQueryClassDTO>
    {

        /// <summary>
        /// Returns SQL with its filters and rights already merged in. Parameter values are bound
        /// separately from GetParams, whose names must match the @ names used here.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,
            string currentAreaNo)
        {
            // The new-item and sales-profit columns are joined in only when the system value
            // ixsavel_customize is "1".
            bool needNewItem = _sysSetSrv.GetSystemValByVarId("ixsavel_customize") == "1";

            // The outer SELECT keeps every column of the per-class purchase subquery aliased a,
            // then adds the five extra columns.
            StringBuilder sql = new StringBuilder();
            sql.Append(@"SELECT a.* ");

            if (needNewItem)
            {
                // profit_rate is profit over sales, with zero returned when sales are zero so the
                // division never fails; for example, profit 20 on sales 100 gives 0.2. ISNULL
                // turns classes with no new items or sales into 0.
                sql.Append(@",ISNULL(b.new_item_qty, 0) AS new_item_qty, ISNULL(c.total_sale_qty, 0) AS total_sale_qty,
ISNULL(c.total_sale_amt, 0) AS total_sale_amt, ISNULL(c.profit_amt, 0) AS profit_amt,
CASE WHEN ISNULL(c.total_sale_amt, 0) <> 0 THEN ISNULL(c.profit_amt, 0) / ISNULL(c.total_sale_amt, 0) ELSE 0 END AS profit_rate ");
            }
            else
            {
                // Constant zero columns keep the result shape the same whether or not the extra
                // joins run.
                sql.Append(@",0 AS new_item_qty, 0.00 AS total_sale_qty, 0.00 AS total_sale_amt, 0.00 AS profit_amt, 0.00 AS profit_rate ");
            }
            // The WHERE keeps only PI and RO, so each ELSE branch on trans_no handles RO. Example:
            // 10 units bought and 3 returned at price 5 give pi_qty 10, return_qty -3, pi_amt 50,
            // return_amt -15, and sub_qty 7 plus net gift quantity. sub_amt_tax takes the tax
            // share of a tax-inclusive amount: 2 units at 113 with tax 0.13 give 226*0.13/1.13 =
            // 26. plus_amt is quantity times sale price minus purchase price. Lines with no item
            // info row fall into a NULL class group, unless an item filter in {0} drops them.
            sql.Append(@"FROM (
SELECT  t_bd_item_info.item_clsno,
        t_bd_item_cls.item_clsname,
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
LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno=t_bd_item_info.item_clsno
WHERE c.approve_flag = '1'
AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
{0}
GROUP BY t_bd_item_info.item_clsno,t_bd_item_cls.item_clsname
) a
");
            // Counts items whose build_date falls within the report dates, per class.
            if (needNewItem)
            {
                sql.Append(@"LEFT JOIN (
  SELECT item_clsno, COUNT(1) AS new_item_qty
  FROM t_bd_item_info WITH(NOLOCK)
  WHERE 1 = 1
");
                // The class and date filters apply to item build_date here, not to sheet
                // work_date.
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    sql.Append("AND item_clsno LIKE @item_clsno ");
                }
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sql.Append("AND build_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sql.Append("AND build_date <= @endDate ");
                }
                sql.Append(@"GROUP BY item_clsno
) b ON a.item_clsno = b.item_clsno
");

                // Sales per class from the daily summary: quantity is order plus POS minus POS
                // returns plus POS send quantity, and profit is net sales amount minus average
                // cost.
                sql.Append(@"LEFT JOIN (
  SELECT b.item_clsno,
  SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS total_sale_qty,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS total_sale_amt,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt - a.avg_cost_amt) AS profit_amt
  FROM t_da_jxc_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
  WHERE 1 = 1
");
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    sql.Append("AND b.item_clsno LIKE @item_clsno ");
                }
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sql.Append("AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sql.Append("AND a.oper_date <= @endDate ");
                }
                // The purchase side matches c.branch_no LIKE @branch_no, and GetParams gives that
                // value a trailing %. Here only its first four characters are used: a branch value
                // of 00010203 becomes 00010203% there but 0001% here.
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sql.Append("AND a.branch_no LIKE LEFT(@branch_no, 4) + '%' ");
                }
                if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    sql.Append("AND b.item_no LIKE @item_no ");
                }
                if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    sql.Append("AND b.item_brand LIKE @item_brand ");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    // The supplier filter is checked against the item's main_supcust, because
                    // daily sales rows carry no sheet supplier.
                    sql.Append("AND b.main_supcust = @supcust_no ");
                }
                if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
                {
                    sql.Append("AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
                }
                if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    sql.Append("AND b.season_no = @season_id ");
                }
                // The condition key is pricefea_id, but the SQL parameter is @price_property,
                // matching the name GetParams adds.
                if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                {
                    sql.Append("AND b.price_property = @price_property ");
                }
                if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                {
                    sql.Append("AND b.age_id = @age_id ");
                }
                // {1} receives the branch and brand or class rights collected in saleRight, which
                // refer to aliases a and b of this subquery.
                sql.Append(@"{1}
GROUP BY b.item_clsno
) c ON a.item_clsno = c.item_clsno
");
            }

            // sWhere refers to the inner purchase aliases c and t_bd_item_info, while saleRight
            // refers to the sales subquery aliases a and b. A new rights rule usually needs a line
            // in both.
            StringBuilder sWhere = new StringBuilder();
            StringBuilder saleRight = new StringBuilder();
            // Report dates filter on sheet work_date. GetParams widens the end date to the end of
            // that day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            // sheet_type narrows the PI or RO pair down to one of them, compared exactly, with no
            // wildcard.
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND c.trans_no =@sheet_type");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND c.supcust_no = @supcust_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND c.order_man LIKE @order_man");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the sheet branch are matched against branch
                // numbers in the requested area class.
                sWhere.Append(" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND t_bd_item_info.season_no = @season_id");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND t_bd_item_info.price_property = @price_property");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sWhere.Append(" AND t_bd_item_info.age_id = @age_id");
            }

            // 限制按分店权限查
            string grantedBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // 权限判断 admin 默认1001
            if (!"1001".Equals(currentOperId))
            {
                // grantedBranchs goes into IN(...) as literal text, so GetGrantBranch must return
                // a ready SQL value list.
                if (!string.IsNullOrEmpty(grantedBranchs))
                {
                    sWhere.Append(" AND left(c.branch_no,4) IN(" + grantedBranchs + ")");
                    saleRight.Append(" AND left(a.branch_no,4) IN(" + grantedBranchs + ")");
                }
                else
                {
                    // With no granted branches, 1=2 makes both the purchase subquery and the sales
                    // join return no rows.
                    sWhere.Append(" AND 1=2");
                    saleRight.Append(" AND 1=2");
                }

            }
            // masterBrands holds the brand or class codes allowed for the operator, as returned by
            // CheckDataGrant. Like the branch list, it is inserted as raw SQL list text.
            DataRightType dataRightType;
            string masterBrands;
            // 数据权限
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // If CheckDataGrant fails, the else branch adds 1=2 and the report is empty. If it
            // passes but price data authorization is off, no brand or class limit is added.
            if (CheckDataGrant(currentOperId, out dataRightType, out masterBrands))
            {
                if (usePriceDataAuthorization)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // With brand_one_level_6bit set to 1, the whole brand code must be in the
                        // list. Otherwise, a brand passes when its first one or two characters are
                        // in the list.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            sWhere.AppendFormat(@" AND (t_bd_item_info.item_brand IN({0})) ", masterBrands);
                            saleRight.AppendFormat(@" AND (b.item_brand IN({0})) ", masterBrands);
                        }
                        else
                        {
                            sWhere.AppendFormat(@" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", masterBrands);
                            saleRight.AppendFormat(@" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", masterBrands);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class rights match on a one- or two-character class prefix, the same way
                        // as brand rights.
                        sWhere.AppendFormat(@" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", masterBrands);
                        saleRight.AppendFormat(@" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", masterBrands);
                    }
                }
            }
            else
            {
                sWhere.Append(" AND 1=2");
                saleRight.Append(" AND 1=2");
            }

            // The purchase filters fill the {0} placeholder inside the inner subquery only, so
            // they never reach the new-item or sales joins. Those joins repeat their own filters
            // above, and the rights reach the sales join through {1}. Any literal brace added to
            // the SQL text would break this Format call.
            return string.Format(sql.ToString(), sWhere.ToString(), saleRight.ToString());
        }

        /// <summary>
        /// Builds parameters only for conditions with non-blank values, using the same tests as
        /// GetSqlString, so each @ name in the SQL gets a value. time is used as the upper bound
        /// when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that parses to null falls back to the earliest date in the code, so
                // the lower bound never excludes anything.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime d = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    d = (DateTime)beginDate;
                ret.Add(new SqlParameter("@beginDate", d));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime d = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // When the end date is today or later and a time is supplied, that time is the
                    // bound. Otherwise, the end date is moved to 23:59:59 of that day, so records
                    // from the whole last day are included.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 &&
                        time.HasValue)
                    {   // 查询最后日期没加时分秒备用
                        d = time.Value;
                    }
                    else
                    {
                        d = ((DateTime)endDate).AddHours(23);
                        d = d.AddMinutes(59);
                        d = d.AddSeconds(59);
                    }
                }
                    
                ret.Add(new SqlParameter("@endDate", d));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes every LIKE filter a prefix match, so a branch value of 0001
                // also matches 00010203.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // sheet_type, season_id, pricefea_id and age_id are bound without % because the
                // SQL compares them with =.
                ret.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcustList = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with [ and containing ] is cut to the text between the first [
                // and the first ], so [S001] becomes S001. Any other value is passed as it is.
                // Either way, the SQL compares it with =.
                if (supcustList.IndexOf('[') == 0 && supcustList.Contains('[') && supcustList.Contains(']'))
                {
                    supcustList = supcustList.Substring(1, supcustList.IndexOf(']') - 1);
                    ret.Add(new SqlParameter("@supcust_no", supcustList));
                }
                else
                    ret.Add(new SqlParameter("@supcust_no", supcustList));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            return ret;
        }

        /// <summary>
        /// Returns true when at least one supplier row has both the given number and flag. Null
        /// arguments are bound as empty strings, so the query never binds a null parameter.
        /// </summary>
        bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Creates a new repository on each call and runs the query through its Database.
            EvmetorRepository rps = new EvmetorRepository();
            string sql = " SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> a = rps.Database.SqlQuery<EVMETOR.ESHOP5.Entity.t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (a.Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}
