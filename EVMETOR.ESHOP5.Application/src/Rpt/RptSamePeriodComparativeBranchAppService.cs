/*
 * Produces the branch-level comparison of sales for this month, the same month last year and the
 * previous month. GetSqlString builds the branch filters and permission fragments and hands them,
 * with the branch column lists, to RptSamePeriodSql.Build. GetParams supplies @operdate, which
 * defaults to today, plus the prefix parameters for the same two filters. GetSumSqlString and
 * GetDefaultSort give totals and sort by branch. The DTO carries the per-period quantities,
 * amounts, profits and ratio fields.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSamePeriodComparativeBranchAppService : BaseReportAppService<RptSamePeriodComparativeBranchDTO>
    {
        /// <summary>
        /// 行查询：按门店的本月、去年同月、上月前台销售对比（与品牌、类别同期对比同表同口径），条件与 GetParams 相同
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each filter is added only when its condition is non-empty, in step with the
            // parameters GetParams adds. They use alias a for branch_no and d for branch_clsno.
            string where = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].Value<string>().Trim()))
            {
                where += " AND a.branch_no like @branch_no";
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].Value<string>().Trim()))
            {
                where += " AND d.branch_clsno like @branch_area";
            }
            // The branch and brand permission helpers receive null instead of the request
            // conditions, so only operator and login context reach them. Both fragments are
            // appended after the optional filters.
            return RptSamePeriodSql.Build("branch_no, branch_name", "a.branch_no, d.branch_name", where
                + GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// Totals sum only the raw quantity, amount and profit columns. The ratio fields get no
        /// total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sameMonth_amt) AS sameMonth_amt,SUM(sameMonth_qty) AS sameMonth_qty,SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,SUM(thisMonth_profitamt) AS thisMonth_profitamt,SUM(sameMonth_profitamt) AS sameMonth_profitamt,
SUM(prevMonth_qty) AS prevMonth_qty,SUM(thisMonth_amt) AS thisMonth_amt,SUM(thisMonth_qty) AS thisMonth_qty";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            string date = null;
            // The value is passed as an untrimmed string. When it is missing or blank, today's
            // date in yyyy-MM-dd form is used instead.
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].Value<string>().Trim()))
            {
                date = conditions["operdate"].Value<string>();
            }
            else
            {
                date = DateTime.Now.ToString("yyyy-MM-dd");
            }
            paramList.Add(new SqlParameter("@operdate", date));
            // A trailing "%" turns both filters into prefix matches for the LIKE clauses in
            // GetSqlString.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].Value<string>().Trim() + "%"));
            }
            return paramList;
        }
    }

    public class RptSamePeriodComparativeBranchDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }

        public decimal? sameMonth_qty { get; set; }//去年本月销售数量
        public decimal? prevMonth_qty { get; set; }//上月销售数量
        public decimal? thisMonth_qty { get; set; }//本月销售数量
        public decimal? sameMonth_amt { get; set; }//去年本月销售
        public decimal? prevMonth_amt { get; set; }//上月销售
        public decimal? thisMonth_amt { get; set; }//本月销售

        /// <summary>
        /// Ratio fields are not part of the totals row built by GetSumSqlString.
        /// </summary>
        public decimal? samemonth_rat { get; set; }//同比
        public decimal? thismonth_rat { get; set; }//环比

        public decimal? prevMonth_profitamt { get; set; }//上月毛利额=销售金额-销售成本
        public decimal? thisMonth_profitamt { get; set; }//本月毛利额=销售金额-销售成本

        public decimal? sameMonth_profitamt { get; set; }//去年本月毛利额=销售金额-销售成本

        public decimal? samemonth_parat { get; set; }//同比

        public decimal? thismonth_parat { get; set; }//环比

    }
}
