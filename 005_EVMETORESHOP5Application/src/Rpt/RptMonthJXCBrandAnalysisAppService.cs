using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// This is the report grouped by brand, with rows ordered by brand unless another sort is
    /// given. It uses the same sum list as the category reports.
    /// </summary>
    public class RptMonthJXCBrandAnalysisAppService : BaseReportAppService<RptMonthJXCBrandAnalysisDTO>
    {
        protected override string GetSumSqlString()
        {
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
            return "brand";
        }

        /// <summary>
        /// This report accepts only month, branch, branch area and brand filters. Any item,
        /// supplier or category keys in conditions are ignored.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch value is trimmed and given a trailing % for a prefix match.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //分公司区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand is prefix-matched too. For example, "AB" also matches brand "ABC".
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }
    }
}
