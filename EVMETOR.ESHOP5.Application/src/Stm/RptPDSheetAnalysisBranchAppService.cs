/*
 * Produces the stock-count analysis report summed per branch. GetSqlString chooses a branch grant
 * for the operator. It then builds a grouped query from the shared RptPDSheetAnalysisSql pieces.
 * GetParams binds the date bounds and optional filters, using the parameter names that the query
 * expects. GetSumSqlString and GetDefaultSort give the totals row and the ordering.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Each result row maps to RptPDSheetAnalysisBranchDTO, so the column aliases must match its
    /// property names.
    /// </summary>
    public  class RptPDSheetAnalysisBranchAppService : Core.BaseReportAppService<RptPDSheetAnalysisBranchDTO>
    {
        /// <summary>
        /// 已审核盘点单按门店（仓库编号前四位）汇总账存、盘点与盈亏数量，盈亏与盘点金额按进价、售价（见 RptPDSheetAnalysisSql）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The grant is null for operator "1001", and for branch "0000" when the user has not
            // logged in through an area. Every other user gets the result of GetGrantBranch. The
            // grant is then passed to RptPDSheetAnalysisSql.Where.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // LEFT(m.branch_no,4) is used in the select, the name lookup and the GROUP BY. This
            // merges all branch numbers that share their first four characters into one row:
            // "000101" and "000102" both add into "0001".
            return "SELECT LEFT(m.branch_no,4) AS branch_no, dbo.fn_get_branch_name(LEFT(m.branch_no,4)) AS branch_name, " + RptPDSheetAnalysisSql.SumColumns
                + RptPDSheetAnalysisSql.SumLines + RptPDSheetAnalysisSql.Where(conditions, "@begindate", "@enddate", grant, "branch_no", "sheet_no")
                + " GROUP BY LEFT(m.branch_no,4)";
        }

        /// <summary>
        /// The totals row adds up every quantity and amount column of the branch rows, under the
        /// same aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(inPrice) AS inPrice,SUM(salePrice) AS salePrice";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();//参数
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //开始日期、结束日期
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (_beginDate != null)
                {
                    beginDate = (DateTime)_beginDate;
                }

            }
            parameters.Add(new SqlParameter("@begindate", beginDate));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                if (_endDate != null)
                {
                    // An end date of today or later, when the caller passes a time, is replaced by
                    // that exact time. A past end date becomes 23:59:59 on that day.
                    if (DateTime.Compare((DateTime)_endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }

                    else
                    {
                        endDate = ((DateTime)_endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@enddate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch and sheet filters are prefix matches: a value such as "01" is bound
                // as "01%".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The sheet number here matches only as a prefix, whereas the cost-price-change
                // report matches it anywhere.
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
        /// <summary>
        /// Rows are ordered by the four-character branch prefix that the query groups on.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
