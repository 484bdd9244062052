/*
 * Builds the query and parameters for a per-brand comparison of net quantity, net sales amount and
 * gross profit. It covers the month of @operdate, the month before it and the same month a year
 * earlier, with growth ratios. GetSqlString assembles one statement with three date-windowed
 * subqueries that share a single WHERE clause, made from the branch filters, the operator's branch
 * grant and the price data right. GetParams supplies @operdate, @branch_no and @branch_area, and
 * it adds a branch parameter exactly when GetSqlString writes the LIKE that uses it.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Transactions;
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using EnumDataRightType = EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    // <summary>
    ///  报表服务类
    /// </summary>
    public partial class RptSamePeriodComparativeBrandAppService : BaseReportAppService<RptSamePeriodComparativeBrandDTO>
    {
        #region 方法
        /// <summary>
        /// Sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The text keeps {0}, {1} and {2} for string.Format to fill at the end, so it must
            // hold no other braces.
            StringBuilder sbText = new StringBuilder();

            // Every brand in t_bd_item_brand gets a row, and isnull turns a missing total into 0.
            // A ratio is (current - base) / base, so 150 against 100 gives 0.5; a zero base gives
            // 1 if there were current sales, else 0. In each subquery, amount is pos_amt -
            // pos_ret_amt, quantity is pos_qty + pos_send_qty - pos_ret_qty, and profit is amount
            // minus quantity times cost_price, so 90 on 10 units costing 6 gives 30.
            sbText.Append(
                @" select A.item_brand, A.item_brandname,
                               isnull(D.prevMonth_amt,0) AS prevMonth_amt,
                               isnull(D.prevMonth_qty,0) AS prevMonth_qty,
                               isnull(B.thisMonth_amt,0) as thisMonth_amt,
                               isnull(B.thisMonth_qty,0) as thisMonth_qty,
                               isnull(C.sameMonth_amt,0) as sameMonth_amt,
                               isnull(C.sameMonth_qty,0) as sameMonth_qty,
                               case isnull(C.sameMonth_amt,0) when 0 then (case isnull(B.thisMonth_amt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_amt,0) - isnull(C.sameMonth_amt,0)) /  isnull(C.sameMonth_amt,0)  end as samemonth_rat,
                               case isnull(D.prevMonth_amt,0) when 0 then (case isnull(B.thisMonth_amt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_amt,0) - isnull(D.prevMonth_amt,0)) /  isnull(D.prevMonth_amt,0)  end as thismonth_rat,
                               isnull(D.prevMonth_profitamt,0) AS prevMonth_profitamt,
                               isnull(B.thisMonth_profitamt,0) as thisMonth_profitamt, 
                               isnull(C.sameMonth_profitamt,0) as sameMonth_profitamt,
                               case isnull(C.sameMonth_profitamt,0) when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_profitamt,0) - isnull(C.sameMonth_profitamt,0)) /  isnull(C.sameMonth_profitamt,0)  end as samemonth_parat,
                               case isnull(D.prevMonth_profitamt,0) when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_profitamt,0) - isnull(D.prevMonth_profitamt,0)) /  isnull(D.prevMonth_profitamt,0)  end as thismonth_parat
                                    from t_bd_item_brand A left join 
                                    (select c.item_brand,
                                    ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS thisMonth_amt ,
                                    ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS thisMonth_qty,
                                        ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS thisMonth_profitamt
                                    FROM    t_da_jxc_daysum a 
                                    left join t_bd_item_info b on a.item_no = b.item_no
                                    left join t_bd_item_brand c  on c.item_brand = b.item_brand
                                    left join t_bd_branch_info d on a.branch_no=d.branch_no
                                     {0} ");
            // These conditions follow {0}, extending its WHERE 1=1. The month start is @operdate
            // minus (day number - 1) days, so day 15 steps back 14 days to day 1, and convert
            // style 120 into char(10) gives yyyy-mm-dd. Subquery B runs up to, but not including,
            // the same point one month on.
            sbText.Append(
                @"    and a.oper_date >= convert(char(10),dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate),120)
                            and a.oper_date <  convert(char(10),dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                            group by c.item_brand ) as B on A.item_brand = B.item_brand left join 
                            (select c.item_brand,
                            ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS sameMonth_amt ,
                            ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS sameMonth_qty,
                                               ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS sameMonth_profitamt
                            FROM    t_da_jxc_daysum a 
                            left join t_bd_item_info b on a.item_no = b.item_no
                            left join t_bd_item_brand c  on c.item_brand = b.item_brand
                            left join t_bd_branch_info d on a.branch_no=d.branch_no
                            {1} ");
            // Subquery C shifts both bounds back one year, covering the same calendar month of the
            // previous year.
            sbText.Append(
                @"    and a.oper_date >= convert(char(10),dateAdd(Year,-1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                            and a.oper_date <  convert(char(10),dateAdd(Year,-1,dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate))),120)
                            group by c.item_brand) as C on A.item_brand = C.item_brand left join 
                            (select c.item_brand,
                            ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS prevMonth_amt ,
                            ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0)  AS prevMonth_qty,
                                       ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS prevMonth_profitamt
                            FROM    t_da_jxc_daysum a 
                            left join t_bd_item_info b on a.item_no = b.item_no
                            left join t_bd_item_brand c  on c.item_brand = b.item_brand
                            left join t_bd_branch_info d on a.branch_no=d.branch_no
                            {2} ");
            // Subquery D runs from the previous month's first day up to this month's first day.
            // The final filter drops brands with no this-month or previous-month quantity and no
            // same-month amount.
            sbText.Append(
                @"    and a.oper_date >= convert(char(10),dateAdd(month,-1,convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)),120)
                            and a.oper_date < convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)
                            group by c.item_brand) as D on A.item_brand = D.item_brand
                            where ((thisMonth_qty IS NOT NULL AND thisMonth_qty<>0) OR (prevMonth_qty IS NOT NULL AND prevMonth_qty<>0) OR (sameMonth_amt IS NOT NULL AND sameMonth_amt<>0)) ");

            // Every condition collected here starts with AND and is shared by all three
            // subqueries, so each filter applies to every period.
            StringBuilder sbWhere = new StringBuilder();
            #region 查询条件
            // Written only when branch_no is present and not blank, the same test GetParams uses
            // before adding @branch_no.
            if (conditions.Keys.Contains("branch_no")
                    && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no like @branch_no ");
            }
            // d is t_bd_branch_info, so its branch_clsno is matched by the @branch_area prefix.
            if (conditions.Keys.Contains("branch_area")
                    && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND d.branch_clsno like @branch_area ");
            }
            // The granted-branch text goes into the SQL as is, after = or inside IN(...), so it
            // must already be valid SQL in those places.
            string sGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // No branch restriction applies when currentOperId is "1001". Otherwise the case
            // depends on currentBranchNo and isAreaLogin, and in each case an empty grant adds AND
            // 1=2 so no rows come back.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(sGrantBranch))
                    {
                        // For a branch header, rows come from branches whose branch_header is the
                        // grant, plus the grant itself if its trade_type is '1'; any other branch
                        // sees only its own rows.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //分公司包含直营连锁门店数据,
                            sbWhere.AppendFormat(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", sGrantBranch);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND a.branch_no={0}", sGrantBranch);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // For "0000" with an area login, rows are limited to the granted branches,
                    // minus branches with trade_type '1'.
                    if (!string.IsNullOrEmpty(sGrantBranch))
                    {
                        sbWhere.AppendFormat(" AND a.branch_no IN({0})", sGrantBranch);
                        sbWhere.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // For "0000" without an area login the grant is only tested for being
                    // non-empty; rows are kept unless their branch has a branch_header other than
                    // '0000' or trade_type '1'.
                    if (!string.IsNullOrEmpty(sGrantBranch))
                    {
                        sbWhere.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            DataRightType dataRightType = default(DataRightType);
            string dataRightId = null;
            // Both checks always run. When UsePriceDataAuthorization returns true, an operator for
            // whom CheckDataGrant returns false gets AND 1=2 and sees nothing; when it returns
            // false no data-right filter is added.
            bool usePriceDataAuthoriztion = UsePriceDataAuthorization();
            bool usePriceDataAuthorztion = CheckDataGrant(currentOperId, out dataRightType, out dataRightId);
            // 价格保密权限：商品品牌/类型/中分类限定
            if (usePriceDataAuthoriztion)
            {
                if (usePriceDataAuthorztion)
                {
                    // Only BRAND_ONLY and CATEGORY_ONLY add a filter; other grant types leave rows
                    // unrestricted. dataRightId is placed inside IN(...), so it must be a list in
                    // SQL form.
                    if (dataRightType == EnumDataRightType.BRAND_ONLY)
                    {
                        //是否是系统品牌6位
                        string brandJxc = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        // With brand_one_level_6bit equal to "1" the item's full brand code must
                        // be listed; any other value matches the list against the code's first two
                        // characters or its first character.
                        if (brandJxc == "1")
                        {
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightId);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightId);
                        }
                    }
                    else if (dataRightType == EnumDataRightType.CATEGORY_ONLY)
                    {
                        // A listed one- or two-character category code admits every item_clsno
                        // that starts with it.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightId);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

            // WHERE 1=1 lets each condition, including the date conditions placed after each
            // placeholder, begin with AND.
            string sWhere = sbWhere.Length > 0
                    ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString())
                    : "WHERE 1=1";

            // One WHERE text fills all three placeholders, so B, C and D differ only in their date
            // windows.
            string sql = string.Format(sbText.ToString(), sWhere, sWhere, sWhere);
            #endregion
            return sql;

        }

        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string operdate = "";
            // @operdate is always added, since every subquery uses it. A missing or blank value
            // falls back to today as yyyy-MM-dd, and a supplied value is passed untrimmed as text.
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].ToObject<string>().Trim()))
            {
                operdate = conditions["operdate"].ToObject<string>();
            }
            else
            {
                operdate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            parameters.Add(new SqlParameter("@operdate", operdate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed and suffixed with % for the LIKE, so "01" matches every branch_no
                // beginning with 01.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Same prefix rule for branch_area, which is matched against branch_clsno.
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        #endregion
    }
}
