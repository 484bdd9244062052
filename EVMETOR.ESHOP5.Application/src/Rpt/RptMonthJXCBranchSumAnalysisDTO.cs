/*
 * Carries one row of a monthly per-branch, per-item report. Text fields identify the item class,
 * branch, item, brand and supplier. Nullable decimal fields hold the quantity and amount figures,
 * so a value the query does not return stays null rather than zero. The grid column settings in
 * this document name properties such as so_amt, avg_cost_amt and pi_nottax_amt by string, so a
 * renamed property here must be matched in those settings.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptMonthJXCBranchSumAnalysisDTO : BaseReportDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// Quantities and amounts mostly come in _qty/_amt pairs that share a prefix. A few
        /// prefixes add a second amount (init_amt2, settle_amt2) or a cost amount (mo_cost_amt,
        /// mi_cost_amt, oo_cost_amt) further down.
        /// </summary>
        public decimal? init_qty { get; set; }
        public decimal? init_amt { get; set; }
        public decimal? init_amt2 { get; set; }
        public decimal? pi_qty { get; set; }
        public decimal? pi_amt { get; set; }

        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? pos_qty { get; set; }
        public decimal? pos_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }

        public decimal? mi_qty { get; set; }
        public decimal? mi_amt { get; set; }
        public decimal? mo_qty { get; set; }
        public decimal? mo_amt { get; set; }
        public decimal? oo_qty { get; set; }
        public decimal? oo_amt { get; set; }

        public decimal? settle_qty { get; set; }
        public decimal? settle_amt { get; set; }
        public decimal? settle_amt2 { get; set; }

        public decimal? cost_change_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }

        public string item_sup_flag { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string brand { get; set; }
        public string brandname { get; set; }
        public string main_supcust { get; set; }
        public string sup_name { get; set; }

        public decimal? nottax_amt { get; set; }
        public decimal? pi_nottax_amt { get; set; }

        public decimal? mo_cost_amt { get; set; }
        public decimal? oo_cost_amt { get; set; }
        public decimal? diff_cost_amt { get; set; }

        public string item_size { get; set; }
        public string unit_no { get; set; }

        public decimal? mi_cost_amt { get; set; }
    }
}
