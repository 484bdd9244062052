/*
 * One row of the per-branch sales summary, with properties named after the query's column aliases.
 * qty_rate and amt_rate come back from SQL as 0 and are set in Query as shares of the total.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryBranchDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        
        public decimal? so_qty { get; set; }

        public decimal? qty_rate { get; set; }
        
        public decimal? so_amt { get; set; }

        public decimal? amt_rate { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? avg_profit_amt { get; set; }

        public decimal? avg_rate { get; set; }

        public decimal? ao_amt { get; set; }

        public decimal? profitamt { get; set; }

        public decimal? not_tax_amt { get; set; }

        public decimal? not_tax_cost_amt { get; set; }
    }

}
