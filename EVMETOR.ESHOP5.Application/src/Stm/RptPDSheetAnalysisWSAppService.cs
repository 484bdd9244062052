/*
 * Builds a per-branch summary of stock-count sheets. GetSqlString selects each branch with its
 * name and the shared RptPDSheetAnalysisSql sum columns, filters by date, grant, branch and sheet,
 * and groups by m.branch_no. GetParams binds @begindate, @enddate and the two optional filters
 * that the statement names. GetSumSqlString totals every quantity and amount column across
 * branches for the summary row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisWSAppService : BaseReportAppService<RptPDSheetAnalysisWSDTO>
    {
        /// <summary>
        /// 已审核盘点单按仓库汇总账存、盘点与盈亏数量，盈亏与盘点金额按进价、售价（见 RptPDSheetAnalysisSql）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Operator 1001, and branch 0000 outside area login, pass a null grant; any other
            // login gets its grant from GetGrantBranch.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Only branch_no and sheet_no are given to Where as filter keys. Color, size, barcode,
            // year and season conditions have no effect here, and GetParams adds no parameters for
            // them.
            return "SELECT m.branch_no, dbo.fn_get_branch_name(m.branch_no) AS branch_name, " + RptPDSheetAnalysisSql.SumColumns
                + RptPDSheetAnalysisSql.SumLines + RptPDSheetAnalysisSql.Where(conditions, "@begindate", "@enddate", grant, "branch_no", "sheet_no")
                + " GROUP BY m.branch_no";
        }

        /// <summary>
        /// The summary row adds up the per-branch totals, including inPrice and salePrice.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(inPrice) AS inPrice,SUM(salePrice) AS salePrice";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();


            // Missing, blank or unconvertible dates fall back to bounds wide enough to leave the
            // range open.
            var begindate = new DateTime(1900, 1, 1, 0, 0, 0);
            var enddate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    begindate = dt.Value;
                }
            }
            ps.Add(new SqlParameter("@begindate", begindate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // End dates of today or later use the supplied time, when present, as the
                    // cutoff; earlier dates end at 23:59:59 of that day.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        enddate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            ps.Add(new SqlParameter("@enddate", enddate));

            // Branch and sheet values get a trailing % wildcard and are added only when non-blank.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@sheet_no",
                    conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            return ps;
        }


        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }

    /// <summary>
    /// branch_name is computed in the SQL by dbo.fn_get_branch_name from branch_no, not stored per
    /// row.
    /// </summary>
    public class RptPDSheetAnalysisWSDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店（仓库）编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店（仓库）名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 盘点数量
        /// </summary>
        public decimal? check_qty { get; set; }
        /// <summary>
        /// 差异数量
        /// </summary>
        public decimal? balance_qty { get; set; }
        /// <summary>
        /// 盈利金额
        /// </summary>
        public decimal? in_amt { get; set; }
        /// <summary>
        /// 亏损金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? salePrice { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? inPrice { get; set; }
    }
}
