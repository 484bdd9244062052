/*
 * Builds the SQL text, parameters, totals expression and default ordering for a purchase, sales
 * and stock report grouped by item season, as overrides of the purchase report base class.
 * GetSqlString totals approved PI and RO purchase sheet lines per season. When the
 * ixsavel_customize setting is "1", it also left-joins per-season counts of newly built items and
 * sales totals from the daily summary table; otherwise those columns are constant zeros. Each
 * filter in the conditions dictionary becomes a named placeholder, and GetParams adds the matching
 * parameter under the same key test. Branch and data-right restrictions are appended to both the
 * purchase subquery and the sales subquery.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进销存统计表（按季节显示）
    /// </summary>
    public class RptPurchaseItemQuerySeasonAppService : BasePurchaseReportAppService<RptPurchaseItemQuerySeasonDTO>
    {
        /// <summary>
        /// SQL语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentBranchNo">当前登录门店</param>
        /// <param name="currentBranchTradeType">门店经营类型 0-直营门店 1-加盟门店</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前登录区域</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Read once because it controls two things that must stay in step: the extra select
            // columns reference aliases b and c, and those joins are appended further down only
            // when this flag is true.
            bool IsCustomize = _sysSetSrv.GetSystemValByVarId("ixsavel_customize", null) == "1" ? true : false;
            StringBuilder sqlStr = new StringBuilder();
            // a.* passes through season_no, season_name and every purchase aggregate column from
            // the subquery aliased a.
            sqlStr.Append("SELECT a.* ");
            if (IsCustomize)
            {
                // profit_rate is a ratio with a zero guard. For example, profit_amt 30 over
                // total_sale_amt 120 gives 0.25, and a season with no sales gets 0 instead of a
                // divide-by-zero error.
                sqlStr.Append(@",ISNULL(b.new_item_qty, 0) AS new_item_qty, ISNULL(c.total_sale_qty, 0) AS total_sale_qty,
ISNULL(c.total_sale_amt, 0) AS total_sale_amt, ISNULL(c.profit_amt, 0) AS profit_amt,
CASE WHEN ISNULL(c.total_sale_amt, 0) <> 0 THEN ISNULL(c.profit_amt, 0) / ISNULL(c.total_sale_amt, 0) ELSE 0 END AS profit_rate ");
            }
            else
            {
                // Constant zeros keep the column list identical to the customized case, so the
                // same DTO fields are filled either way. No b or c alias is joined in this branch.
                sqlStr.Append(",0 AS new_item_qty, 0.00 AS total_sale_qty, 0.00 AS total_sale_amt, 0.00 AS profit_amt, 0.00 AS profit_rate ");
            }

            // RO sums are multiplied by -1 to flip their sign. sub_amt_tax takes the tax share out
            // of a tax-inclusive amount: 2 units at 113 with tax 0.13 give 226 * 0.13 / 1.13 = 26.
            // sub_qty nets real_qty plus send_qty, with PI counted positive and RO negative, since
            // the WHERE clause keeps only those two types. {0} is where the filter and right
            // conditions are inserted.
            sqlStr.Append(@"FROM (
SELECT  t_bd_item_info.season_no,
        t_bd_season_code.season_name,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty ELSE 0 END) * -1 AS return_qty ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty * valid_price ELSE 0 END) AS pi_amt ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty * valid_price ELSE 0 END) * -1 AS return_amt ,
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
LEFT JOIN t_bd_season_code ON t_bd_season_code.season_id=t_bd_item_info.season_no
WHERE c.approve_flag = '1'
AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
{0}
GROUP BY t_bd_item_info.season_no,t_bd_season_code.season_name
) a
");

            // The b join counts items per season from the item table by build_date. Only the
            // season and date filters apply to it, and no branch or data-right condition is added.
            if (IsCustomize)
            {
                sqlStr.Append(@"LEFT JOIN (
  SELECT season_no, COUNT(1) AS new_item_qty
  FROM t_bd_item_info WITH(NOLOCK)
  WHERE 1 = 1
");

                // The same @season_id parameter is used by the purchase and sales subqueries.
                // GetParams adds it once under the identical key test.
                if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND season_no = @season_id ");
                }

                // build_date is compared with the same @beginDate and @endDate values that bound
                // work_date and oper_date elsewhere, so all three column kinds share one range.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND build_date >= @beginDate ");
                }

                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND build_date <= @endDate ");
                }

                sqlStr.Append(@"GROUP BY season_no
) b ON a.season_no = b.season_no
");
                // Sales quantity is so_qty + pos_qty - pos_ret_qty + pos_send_qty. Sales amount
                // leaves out the send term, and profit subtracts avg_cost_amt from that amount.
                // For example, amounts 100 + 50 - 10 with cost 90 give sales 140 and profit 50.
                sqlStr.Append(@"LEFT JOIN (
  SELECT b.season_no,
  SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS total_sale_qty,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS total_sale_amt,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt - a.avg_cost_amt) AS profit_amt
  FROM t_da_jxc_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
  WHERE 1 = 1
");

                // These filters mirror the purchase-side filters but use daily summary and item
                // columns. sheet_type and order_man have no counterpart here because they exist
                // only on purchase sheets.
                if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND b.item_brand LIKE @item_brand ");
                }

                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND b.item_clsno LIKE @item_clsno ");
                }

                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND a.oper_date >= @beginDate ");
                }

                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND a.oper_date <= @endDate ");
                }

                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND a.branch_no LIKE @branch_no ");
                }

                if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND b.item_no LIKE @item_no ");
                }

                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND b.main_supcust = @supcust_no ");
                }

                // Here the full a.branch_no is matched against the area's branch list, whereas the
                // purchase-side area filter matches LEFT(c.branch_no,4).
                if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
                }

                if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND b.season_no = @season_id ");
                }

                if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                {
                    // The placeholder is @price_property although the condition key is
                    // pricefea_id. GetParams maps one to the other.
                    sqlStr.Append("AND b.price_property = @price_property ");
                }

                if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                {
                    sqlStr.Append("AND b.age_id = @age_id ");
                }

                // {1} is replaced by saleRightSqlStr, which holds the branch and data-right limits
                // written against aliases a and b of this sales subquery.
                sqlStr.Append(@"{1}
GROUP BY b.season_no
) c ON a.season_no = c.season_no
");
            }

            // condtionsSqlStr fills {0} and saleRightSqlStr fills {1}. With customizing off, the
            // query text has no {1}, so saleRightSqlStr is built but string.Format ignores it.
            StringBuilder condtionsSqlStr = new StringBuilder();
            StringBuilder saleRightSqlStr = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Purchase rows are bounded by sheet work_date. GetParams extends the end bound to
                // the end of the day or to the time argument.
                condtionsSqlStr.Append(" AND c.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND c.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to this value, so the LIKE is a prefix match: "01" matches
                // branch "0101".
                condtionsSqlStr.Append(" AND c.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            // sheet_type is an exact match, so it can narrow the PI-or-RO rows to just one of the
            // two types.
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND c.trans_no =@sheet_type");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND c.supcust_no = @supcust_no");
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND c.order_man LIKE @order_man");
            }


            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The area subquery returns branch numbers, which are compared with the first four
                // characters of the sheet's branch number.
                condtionsSqlStr.Append(" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND t_bd_item_info.season_no = @season_id");
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND t_bd_item_info.price_property = @price_property");
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                condtionsSqlStr.Append(" AND t_bd_item_info.age_id = @age_id");
            }

            // The returned text is spliced verbatim into IN(...) for both subqueries, so it must
            // already be a valid SQL value list.
            string strWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch restriction. Every other operator is limited to
            // granted branches or sees nothing.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(strWhere))
                {
                    condtionsSqlStr.Append(" AND left(c.branch_no,4) IN(" + strWhere + ")");
                    saleRightSqlStr.Append(" AND left(a.branch_no,4) IN(" + strWhere + ")");
                }
                else
                {
                    // An empty grant list appends a condition that is always false, so the report
                    // returns no rows instead of every branch.
                    condtionsSqlStr.Append(" AND 1=2");
                    saleRightSqlStr.Append(" AND 1=2");
                }
            }

            // These defaults exist only to satisfy the out parameters; CheckDataGrant overwrites
            // them.
            var dataRightType = Domain.Admin.Contract.DataRightType.All;
            string dataRightValue = string.Empty;
            // 数据权限管控，必须判断是否开启
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // The grant is checked even when price data authorization is off, but its result is
            // used only when it is on. With authorization off, no brand or class limit is added.
            bool available = CheckDataGrant(currentOperId, out dataRightType, out dataRightValue);
            if (usePriceDataAuthorization)
            {
                if (available)
                {
                    if (dataRightType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // When this setting is "1", brands must match the granted values exactly.
                        // Otherwise the first two or the first one characters of the brand code
                        // are compared, so one granted value covers all brands under it.
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            condtionsSqlStr.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRightValue);
                            saleRightSqlStr.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightValue);
                        }
                        else
                        {
                            // dataRightValue is placed inside IN(...) as given, so it must be a
                            // ready SQL list. Both the one-character and two-character prefixes
                            // are tried, and matching either is enough.
                            condtionsSqlStr.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRightValue);
                            saleRightSqlStr.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightValue);
                        }
                    }
                    else if (dataRightType == Domain.Admin.Contract.DataRightType.Class)
                    {
                        // Class rights use the same prefix rule as the non-exact brand case. A
                        // right type other than Brand or Class adds no condition.
                        condtionsSqlStr.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRightValue);
                        saleRightSqlStr.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightValue);
                    }
                }
                else
                {
                    // Authorization is on but the operator has no usable grant, so both subqueries
                    // get an always-false condition and return no rows.
                    condtionsSqlStr.Append(" AND 1=2");
                    saleRightSqlStr.Append(" AND 1=2");
                }
            }
            // The built SQL is used as a format string, so the query text must hold no braces
            // other than the {0} and {1} placeholders. The condition texts are passed as arguments,
            // so braces inside them are not parsed.
            return string.Format(sqlStr.ToString(), condtionsSqlStr.ToString(), saleRightSqlStr.ToString());
        }

        /// <summary>
        /// 统计数据Sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals row expression. profit_rate is recomputed from the summed amounts instead of
            // adding rates: seasons with 10/100 and 30/100 give 40/200 = 0.2, not 0.4.
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
SUM(sub_amt_tax) AS sub_amt_tax,
SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt,
SUM(new_item_qty) AS new_item_qty,SUM(total_sale_qty) AS total_sale_qty,
SUM(total_sale_amt) AS total_sale_amt,SUM(profit_amt) AS profit_amt,
CASE WHEN SUM(total_sale_amt) <> 0 THEN SUM(profit_amt) / SUM(total_sale_amt) ELSE 0 END AS profit_rate";
        }


        /// <summary>
        /// GetParms
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every placeholder that GetSqlString appends has a matching parameter here under the
            // same key and non-blank test, so a missing one would leave an undeclared variable in
            // the SQL.
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A value that converts to null falls back to this earliest bound, so the begin
                // filter admits everything.
                DateTime oBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null && beginDate.HasValue)
                {
                    oBeginDate = beginDate.Value;
                }

                parms.Add(new SqlParameter("@beginDate", oBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Without a usable end date, this far-future bound makes the end filter admit
                // everything.
                DateTime oEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null && endDate.HasValue)
                {
                    // An end date of today or later is replaced by the time argument when one is
                    // given. An earlier end date becomes that day at 23:59:59, so the whole last
                    // day is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        oEndDate = time.Value;
                    }
                    else
                    {
                        oEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", oEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE conditions for branch, item, buyer, class, brand
                // and area into prefix matches.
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
                // No "%" is added, because sheet_type is compared with "=".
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
                string _supplyNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with "[" and contains "]" keeps only the code between them:
                // "[S01]Acme" becomes "S01". Any other value is used as typed, with an exact "="
                // match.
                if (_supplyNo.IndexOf('[') == 0 && _supplyNo.Contains('[') && _supplyNo.Contains(']'))
                {
                    _supplyNo = _supplyNo.Substring(1, _supplyNo.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", _supplyNo));
                }
                else
                {
                    parms.Add(new SqlParameter("@supcust_no", _supplyNo));
                }
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season, price property and age values are exact matches, so no wildcard is
                // added.
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                // The parameter is named @price_property to match the SQL placeholder, while its
                // value comes from the pricefea_id key.
                parms.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            return parms;
        }


        /// <summary>
        /// 查询供应商是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Queries the supplier table by number and flag. Null arguments are sent as empty
            // strings, so the query still runs.
            EvmetorRepository evmetorRepository = new EvmetorRepository();
            string sqlStr = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> supcustLst = evmetorRepository.Database.SqlQuery<t_bd_supcust_info>(sqlStr,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            // Any matching row, even several, means the supplier exists. Only an empty result
            // gives false.
            if (supcustLst.Count == 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // season_no comes through the outer SELECT a.*, so it is available as a sort column
            // whether or not customizing is on.
            return "season_no ";
        }
    }

    /// <summary>
    /// 进销存统计表（按季节）中数据的DTO类
    /// </summary>
    public class RptPurchaseItemQuerySeasonDTO : BaseReportDTO
    {
        /// <summary>
        /// 季节编号
        /// </summary>
        public string season_no { get; set; }
        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? pi_qty { get; set; }
        /// <summary>
        /// 采购退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// 采购退货金额
        /// </summary>
        public decimal? return_amt { get; set; }
        /// <summary>
        /// 采购税额
        /// </summary>
        public decimal? sub_amt_tax { get; set; }
        /// <summary>
        /// 采购差价
        /// </summary>
        public decimal? plus_amt { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? sub_qty { get; set; }
        /// <summary>
        /// 采购成本
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 采购售价
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 新增品种数
        /// </summary>
        public int? new_item_qty { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? total_sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? total_sale_amt { get; set; }
        /// <summary>
        /// 利润金额
        /// </summary>
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }
    }
}
