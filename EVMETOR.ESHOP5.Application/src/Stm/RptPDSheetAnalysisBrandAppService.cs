/*
 * Builds the SQL, parameters, totals and default order for a stocktake report summed per
 * four-character branch prefix and per brand. GetSqlString writes its own SUM columns, then
 * appends the shared text from RptPDSheetAnalysisSql. It passes the parameter names @begindate and
 * @enddate, the granted branch list and the filter keys branch_no, sheet_no and item_brand, and
 * GetParams supplies parameters under exactly those names. Both date parameters are always added,
 * with defaults of 1900 and 9999.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stocktake variance report grouped by branch and brand.
    /// </summary>
    public class RptPDSheetAnalysisBrandAppService : BaseReportAppService<RptPDSheetAnalysisBrandDTO>
    {
        /// <summary>
        /// 已审核盘点单按门店（仓库编号前四位）与品牌汇总：盘点金额按进价（另不含进项税）与售价，盈亏金额按进价与售价（见 RptPDSheetAnalysisSql）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // grant stays null for operator "1001" and for branch "0000" without area login. Every
            // other caller gets the list from GetGrantBranch, which is then passed to
            // RptPDSheetAnalysisSql.Where.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Grouping on LEFT(m.branch_no,4) merges warehouses such as 010101 and 010102 into one
            // 0101 row. check_notax_amt divides the cost price by one plus purchase_tax, so a
            // price of 11.3 with a tax of 0.13 gives 10 per unit, and a null tax counts as 0.
            return @"SELECT LEFT(m.branch_no,4) AS branch_no, dbo.fn_get_branch_name(LEFT(m.branch_no,4)) AS branch_name, i.item_brand, br.item_brandname,
                SUM(q.check_qty) AS check_qty, SUM(q.check_qty * i.price) AS check_amt, SUM(q.check_qty * i.price / (1 + ISNULL(i.purchase_tax, 0))) AS check_notax_amt,
                SUM(q.check_qty * i.sale_price) AS check_sale_amt, SUM(q.balance_qty * i.price) AS plus_amt,
                SUM(q.stock_qty) AS stock_qty, SUM(q.balance_qty) AS balance_qty, SUM(q.balance_qty * i.price) AS balance_amt, SUM(q.balance_qty * i.sale_price) AS balance_sale_amt"
                + RptPDSheetAnalysisSql.SumLines + RptPDSheetAnalysisSql.Where(conditions, "@begindate", "@enddate", grant, "branch_no", "sheet_no", "item_brand")
                + " GROUP BY LEFT(m.branch_no,4), i.item_brand, br.item_brandname";
        }

        protected override string GetSumSqlString()
        {
            // Only quantity and balance amount totals are produced; check amounts get no total
            // row.
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(balance_amt) AS balance_amt,SUM(balance_sale_amt) AS balance_sale_amt";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> _paramList = new List<SqlParameter>();
            #region 查询日期条件
            // Parameter names are lowercase (@begindate and @enddate) and must match the SQL text.
            DateTime 截止日期 = new DateTime(1900, 1, 1, 0, 0, 0);   //开始日期
            DateTime 结束日期 = new DateTime(9999, 1, 1, 0, 0, 0);   //结束日期

            //Get BeginDate
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["beginDate"].ToObject<DateTime?>();
                if (tempDateTime.HasValue)
                {
                    截止日期 = tempDateTime.Value;
                }
            }
            // Added regardless of the condition, unlike the filter parameters below, so @begindate
            // always has a value.
            _paramList.Add(new SqlParameter("@begindate", 截止日期));

            //Get EndDate
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                if (tempDateTime.HasValue)
                {
                    // An end date of today or later is capped at the caller's timestamp; otherwise
                    // it is the end of that day.
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果用户输入结束日期为当天日期时，优先使用前台传回来的服务器时间戳
                        结束日期 = time.Value;
                    }
                    else
                    {
                        // For example, 2020-03-05 becomes 2020-03-05 23:59:59. A future date sent
                        // without a timestamp also takes this path.
                        结束日期 = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            _paramList.Add(new SqlParameter("@enddate", 结束日期));
            #endregion


            // Each filter is a prefix match: the trimmed value gets a trailing %, so "01" becomes
            // "01%". Keys left blank add no parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return _paramList;
        }

        protected override string GetDefaultSort()
        {
            // Rows are sorted by branch first, then by brand within each branch.
            return "branch_no,item_brand";
        }
    }
}
