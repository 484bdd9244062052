/*
 * Supplies the totals select list and the default sort column, branch_clsno, for a monthly
 * stock-movement report whose rows are typed as RptMonthJXCAnalysisDTO.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptMonthJXCBigClassAnalysisAppService : BaseReportAppService<RptMonthJXCAnalysisDTO>
    {
        protected override string GetSumSqlString()
        {
            // This is a select-list fragment without SELECT. Each column is summed under its own
            // name, so the totals bind to DTO properties of the same name. SQL SUM skips NULLs and
            // yields NULL when every value is NULL, which matches the nullable decimals.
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
            return "branch_clsno";
        }

    }
}
