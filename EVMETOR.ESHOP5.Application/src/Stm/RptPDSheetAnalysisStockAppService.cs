/*
 * Builds a variance report over stock-count sheets, with one row per branch, sheet and item that
 * sums book, counted and balance quantities alongside purchase and sale prices. GetSqlString joins
 * its select list with the shared SUM lines and WHERE clause from RptPDSheetAnalysisSql. GetParams
 * fills @begin_date, @end_date and one prefix parameter for each condition key that WHERE builder
 * is given. The parameter names must therefore stay in step with the placeholder names passed to
 * Where. GetSumSqlString and GetDefaultSort supply the totals expression and the sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock-count variance report comparing book stock against counted quantities for each count
    /// sheet.
    /// </summary>
    public class RptPDSheetAnalysisStockAppService : BaseReportAppService<RptPDSheetAnalysisStockDTO>
    {
        /// <summary>
        /// 已审核盘点单按单据与商品汇总账存、盘点与盈亏数量，带进价与售价（见 RptPDSheetAnalysisSql）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A null grant is passed to Where for operator id "1001", or for branch "0000" when
            // not logged in by area. Every other caller gets the branch list from GetGrantBranch,
            // with its final argument true.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Every non-aggregated column in the select list must also appear in the GROUP BY
            // below, or SQL Server rejects the query. Adding or removing an item column therefore
            // means editing both lists.
            return @"SELECT m.branch_no, dbo.fn_get_branch_name(m.branch_no) AS branch_name, m.sheet_no, q.item_no, i.item_subno, i.item_name,
                i.price AS in_price, i.sale_price, SUM(q.stock_qty) AS stock_qty, SUM(q.check_qty) AS check_qty, SUM(q.balance_qty) AS balance_qty,
                i.item_clsno, cls.item_clsname, i.item_brand, br.item_brandname"
                + RptPDSheetAnalysisSql.SumLines + RptPDSheetAnalysisSql.Where(conditions, "@begin_date", "@end_date", grant,
                    "item_no", "branch_no", "item_clsno", "item_brand", "sheet_no")
                + @" GROUP BY m.branch_no, m.sheet_no, q.item_no, i.item_subno, i.item_name, i.price, i.sale_price,
                i.item_clsno, cls.item_clsname, i.item_brand, br.item_brandname";
        }

        protected override string GetSumSqlString()
        {
            // These totals must use the column aliases stock_qty, check_qty and balance_qty so
            // they map onto the DTO.
            return @"SUM(stock_qty) AS stock_qty, SUM(check_qty) AS check_qty, SUM(balance_qty) AS balance_qty";
        }

        /// <summary>
        /// The default sort column has to be one of the aliases the select list produces.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no";
        }

        /// <param name="time">更新时间（时分秒ms），如果上送为null则取当前时间</param>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // The two date parameters are always added, because the query names @begin_date and
            // @end_date directly. The other filters are added only when their condition is present
            // and not blank.
            List<SqlParameter> paras = new List<SqlParameter>();
            //开始时间
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            //结束时间
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // When beginDate is missing, blank or parses to null, the lower bound stays at
            // 1900-01-01, so nothing is cut off at the start.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDateTime = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDateTime != null)
                {
                    beginDate = beginDateTime.Value;
                }
            }
            paras.Add(new SqlParameter("@begin_date", beginDate));

            // When endDate is missing, blank or null, the upper bound stays at 9999-01-01.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDateTime = conditions["endDate"].ToObject<DateTime?>();
                if (endDateTime != null)
                {
                    // An end date of today or later uses the caller's time, so the range stops at
                    // the moment of the request instead of the end of the day.
                    if (DateTime.Compare(endDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Past end dates include the whole day, up to 23:59:59.
                        endDate = endDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            //代表会需要查询今天内的数据
            paras.Add(new SqlParameter("@end_date", endDate));

            // A trailing % turns each code into a prefix match, so "A1" matches "A1", "A10" and so
            // on.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            // This list holds only the parameters whose conditions were supplied.
            return paras;
        }
    }
}
