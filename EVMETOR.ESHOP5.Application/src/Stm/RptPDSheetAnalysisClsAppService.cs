/*
 * Builds the SQL, parameters, totals and default order for a stocktake report summed per
 * four-character branch prefix and per item class. Unlike the brand report, it takes its SUM
 * columns from RptPDSheetAnalysisSql.SumColumns. Those are followed by the shared SumLines and by
 * the Where text built from the conditions, the @begindate and @enddate names, the grant list and
 * the keys branch_no, sheet_no and item_clsno. GetParams always adds both dates, plus a prefix
 * parameter for each of those keys that holds a non-blank value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stocktake variance report grouped by branch and item class; its parameter handling matches
    /// the brand report.
    /// </summary>
    public class RptPDSheetAnalysisClsAppService : BaseReportAppService<RptPDSheetAnalysisClsDTO>
    {
        /// <summary>
        /// 已审核盘点单按门店（仓库编号前四位）与商品类别汇总，列同按门店汇总（见 RptPDSheetAnalysisSql）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // null means no branch restriction, which applies to operator "1001" and to branch
            // "0000" without area login. Every other caller gets the GetGrantBranch list.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The trailing comma and space separate the grouping columns from the SumColumns list.
            // Because cls.item_clsname is grouped alongside item_clsno, a class number paired with
            // two different names yields two rows.
            return "SELECT LEFT(m.branch_no,4) AS branch_no, dbo.fn_get_branch_name(LEFT(m.branch_no,4)) AS branch_name, i.item_clsno, cls.item_clsname, "
                + RptPDSheetAnalysisSql.SumColumns + RptPDSheetAnalysisSql.SumLines
                + RptPDSheetAnalysisSql.Where(conditions, "@begindate", "@enddate", grant, "branch_no", "sheet_no", "item_clsno")
                + " GROUP BY LEFT(m.branch_no,4), i.item_clsno, cls.item_clsname";
        }

        protected override string GetSumSqlString()
        {
            // The totals include summed price columns (inPrice and salePrice) as well as amounts.
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(inPrice) AS inPrice,SUM(salePrice) AS salePrice";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> _paramList = new List<SqlParameter>();
            #region 查询日期条件
            // The defaults, 1900 and 9999, apply whenever the condition is missing or does not
            // parse.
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
            // Always added, so both date parameters exist even when no date condition is given.
            _paramList.Add(new SqlParameter("@begindate", 截止日期));

            //Get EndDate
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                if (tempDateTime.HasValue)
                {
                    // An end date of today or later uses the caller's timestamp when one is given.
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果用户输入结束日期为当天日期时，优先使用前台传回来的服务器时间戳
                        结束日期 = time.Value;
                    }
                    else
                    {
                        // For example, an end date of 2020-03-05, given on a later day, becomes
                        // 2020-03-05 23:59:59.
                        结束日期 = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            _paramList.Add(new SqlParameter("@enddate", 结束日期));
            #endregion


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            // item_clsno is the key this report passes to Where in place of the brand report's
            // item_brand. A value of "01" becomes "01%".
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            return _paramList;
        }

        protected override string GetDefaultSort()
        {
            // Rows are sorted by branch, then by item class.
            return "branch_no,item_clsno";
        }
    }
}
