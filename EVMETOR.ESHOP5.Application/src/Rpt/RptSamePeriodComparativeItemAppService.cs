/*
 * Builds the item-level month comparison report by passing item grouping columns and a filter
 * string to RptSamePeriodSql.Build, with parameters from GetParams. GetSqlString and GetParams
 * test the same branch_no and branch_area conditions, so each @-variable the SQL refers to has a
 * matching parameter. GetSumSqlString supplies the footer totals and GetDefaultSort the sort
 * column.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Item-level comparison report; it shares the parameter rules of the branch, brand and
    /// category versions.
    /// </summary>
    public class RptSamePeriodComparativeItemAppService : BaseReportAppService<RptSamePeriodComparativeItemDTO>
    {
        /// <summary>
        /// 行查询：按商品的本月、去年同月、上月前台销售对比（与品牌、类别同期对比同表同口径），条件与 GetParams 相同
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each filter is an " AND ..." fragment. When neither condition is set, only the grant
            // fragments reach the builder.
            string where = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].Value<string>().Trim()))
            {
                where += " AND a.branch_no like @branch_no";
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].Value<string>().Trim()))
            {
                where += " AND d.branch_clsno like @branch_area";
            }
            // The first argument names the output columns and the second gives their source
            // expressions, taking the item name from alias b. The grant helpers get null in place
            // of the request conditions.
            return RptSamePeriodSql.Build("item_no, item_name", "a.item_no, b.item_name", where
                + GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// Nine columns are summed, and no ratio column appears in the footer list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sameMonth_amt) AS sameMonth_amt,SUM(sameMonth_qty) AS sameMonth_qty,SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,SUM(thisMonth_profitamt) AS thisMonth_profitamt,SUM(sameMonth_profitamt) AS sameMonth_profitamt,
SUM(prevMonth_qty) AS prevMonth_qty,SUM(thisMonth_amt) AS thisMonth_amt,SUM(thisMonth_qty) AS thisMonth_qty";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// A blank operdate falls back to today's date string; branch and area filters get a
        /// trailing '%' for prefix matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            string date = null;
            // Blankness is tested on the trimmed value, but the untrimmed string is sent, so "
            // 2020-05-01 " keeps its spaces. The date goes as a string, not a DateTime.
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].Value<string>().Trim()))
            {
                date = conditions["operdate"].Value<string>();
            }
            else
            {
                // This uses the server's local date.
                date = DateTime.Now.ToString("yyyy-MM-dd");
            }
            // @operdate is added unconditionally, unlike the filter parameters below.
            paramList.Add(new SqlParameter("@operdate", date));
            // These tests must stay identical to those in GetSqlString, or the query refers to an
            // undeclared variable.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].Value<string>().Trim()))
            {
                // For example, "AB" becomes "AB%" and matches every branch code starting with AB.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].Value<string>().Trim() + "%"));
            }
            return paramList;
        }
    }

}
