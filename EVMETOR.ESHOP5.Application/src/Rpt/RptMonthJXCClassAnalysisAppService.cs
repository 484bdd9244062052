/*
 * Builds the row query, the totals list and the parameters for the monthly stock-movement report
 * grouped by branch, branch area and item class. GetSqlString passes RptMonthJXCSql.Build the
 * select and group column lists, the incoming conditions, a grant filter and the four condition
 * names month, branch_no, item_clsno and branch_area. GetParams turns those same four keys into
 * SQL parameters. The names in both places must stay in step, since a parameter added here is only
 * useful if the built SQL refers to it. Rows sort by item_clsno by default.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptMonthJXCClassAnalysisAppService : BaseReportAppService<RptMonthJXCClassAnalysisDTO>
    {
        /// <summary>
        /// 行查询：月进销存 t_da_jxc_month 按门店、类别汇总，条件与 GetParams 相同，限定授权门店与品牌
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The fragments from GrantByBranch (alias a, column branch_no) and GrantByBrand (alias
            // b, column item_brand) are joined by plain concatenation into one filter string, so
            // these aliases must match those in the SQL that Build produces.
            return RptMonthJXCSql.Build(RptMonthJXCSql.Branch + "," + RptMonthJXCSql.BranchArea + "," + RptMonthJXCSql.Cls, RptMonthJXCSql.BranchGroup + "," + RptMonthJXCSql.BranchAreaGroup + "," + RptMonthJXCSql.ClsGroup, conditions,
                GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo), "month", "branch_no", "item_clsno", "branch_area");
        }
        protected override string GetSumSqlString()
        {
            // Sums all 26 measures under their own names, so the totals row maps onto
            // RptMonthJXCClassAnalysisDTO by property name.
            var sql = @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt) AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt";
            return sql;
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            // Each key is skipped when it is absent, JSON null, or blank after trimming, because
            // ToObject<string>() and then Trim() give null or "", which IsNullOrEmpty rejects. The
            // month value is passed through trimmed and exact.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // branch_no, item_clsno and branch_area each get a trailing %, so for example " 01
                // " becomes "01%", a prefix pattern.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //分公司区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }
    }
}
