/*
 * Builds a monthly stock-movement report that sums item figures across branches. GetSqlString
 * hands the shared monthly SQL builder the class, item and season columns, their matching group-by
 * lists and the request conditions, with branch and brand grant filters appended. GetSumSqlString
 * gives the totals-row aggregates, GetDefaultSort gives the sort column, and GetParams turns the
 * same conditions into SqlParameter values. Each parameter name here must match a placeholder the
 * builder writes into the SQL.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月商品汇总表
    /// </summary>
    public class RptMonthJXCItemSumAnalysisAppService : BaseReportAppService<RptMonthJXCItemSumAnalysisDTO>
    {
        /// <summary>
        /// 行查询：月进销存 t_da_jxc_month 按商品（各门店合计）汇总，条件与 GetParams 相同，限定授权门店与品牌
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The select list and the group-by list name the same three groups in the same order;
            // a selected group left out of the grouping would make SQL Server reject the query.
            // The two grant strings are joined with no separator, the branch filter on alias a
            // first and then the brand filter on alias b. The brand grant applies even when no
            // item_brand condition is sent.
            return RptMonthJXCSql.Build(RptMonthJXCSql.Cls + "," + RptMonthJXCSql.Item + "," + RptMonthJXCSql.Season, RptMonthJXCSql.ClsGroup + "," + RptMonthJXCSql.ItemGroup + "," + RptMonthJXCSql.SeasonGroup, conditions,
                GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo), RptMonthJXCSql.AllKeys);
        }
        #region 方法(3)
        /// <summary>
        /// 设置合计sql
        /// </summary>

        protected override string GetSumSqlString()
        {
            // Each summed alias matches a DTO property name, so the totals row fills the same
            // fields as the detail rows; renaming one side leaves that total empty.
            return @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt)  AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt";

        }

        /// <summary>
        /// 设置默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // This column must exist in the grouped result, or the ORDER BY fails.
            return "item_no";//设置默认的排序列
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its key is present and its value is non-blank after
            // trimming. The null-conditional ToObject<string>()?.Trim() lets a JSON null value
            // skip the filter instead of throwing. The unguarded Trim in each body runs only after
            // that check has passed. Example: {"item_no":"  6901 "} gives @item_no = "6901%".
            List<SqlParameter> parameters = new List<SqlParameter>();
            //月份

            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                // Month is matched exactly, with no trailing wildcard, unlike the code filters
                // below.
                parameters.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            //机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing "%" makes this a prefix match when used with LIKE, so "01" also
                // matches "0101" and "012".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //商品条码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                // An item code prefix such as "6901" matches every item code that starts with it.
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //供应商编码
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                // The supplier code uses the same trimmed prefix pattern as the codes above it.
                parameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                // A class number matches every class code that starts with the value given.
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                // The area code is also a prefix match, so a short code selects every area code
                // that begins with it.
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // This user-chosen brand prefix narrows the rows further, inside the brand grant
                // filter that GetSqlString always appends.
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));

            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                // The year is passed as a prefix too, so a partly typed year still matches every
                // stored year that starts with it.
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));

            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season is passed without "%", so it must equal the stored id.
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));

            }
            // The list is empty when no condition is filled in. SqlClient binds parameters by
            // name, so the order they are added in does not matter.
            return parameters;
        }
        #endregion
    }
}
