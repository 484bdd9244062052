/*
 * Carries one row of the daily summary analysis report: branch, date, item, category, brand and
 * supplier descriptors as strings, and quantity, amount and price measures as nullable decimals.
 * Its property names match the field values that RptDaysumAnalysisGridColumnCtrl assigns to its
 * grid columns, so a rename here must be mirrored in those column settings.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaysumAnalysisDTO : Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string oper_date { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string brand_name { get; set; }

        /// <summary>
        /// Measures are nullable, so a row can leave a value absent rather than zero; code reading
        /// them must handle null before doing arithmetic.
        /// </summary>
        public decimal? init_qty { get; set; }

        public decimal? init_amt { get; set; }

        public decimal? init_amt2 { get; set; }

        public decimal? pi_qty { get; set; }

        public decimal? pi_amt { get; set; }

        public decimal? so_qty { get; set; }

        public decimal? so_amt { get; set; }

        public decimal? mi_qty { get; set; }

        public decimal? mi_amt { get; set; }

        public decimal? mo_qty { get; set; }

        public decimal? mo_amt { get; set; }

        public decimal? pos_qty { get; set; }

        public decimal? pos_amt { get; set; }
        public decimal? pos_ret_qty { get; set; }

        public decimal? pos_ret_amt { get; set; }

        public decimal? pos_send_qty { get; set; }

        public decimal? pos_send_amt { get; set; }

        public decimal? settle_qty { get; set; }

        public decimal? settle_amt { get; set; }

        /// <summary>
        /// The report grid titles compute_settle_amt as the cost adjustment amount and nosettle_amt
        /// as the tax-exclusive ending cost. It adds both, like settle_amt, only for operators with
        /// COST or PROFIT price rights.
        /// </summary>
        public decimal? compute_settle_amt { get; set; }

        public decimal? nosettle_amt { get; set; }

        public decimal? settle_amt2 { get; set; }

        public decimal? oo_qty { get; set; }

        public decimal? oo_amt { get; set; }

        /// <summary>
        /// The report grid shows these two as sales cost and sales gross profit, and adds them only
        /// under COST or PROFIT price rights.
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        public decimal? avg_profit_amt { get; set; }

        public decimal? cost_price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? purchase_tax { get; set; }

        public decimal? cost_change_amt { get; set; }

        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        public string offline_memo { get; set; }

        public string main_supcust { get; set; }

        public string sup_name { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string year_no { get; set; }

        public string season_no { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public decimal? sale_total { get; set; }

        public decimal? pi_amt_notax { get; set; }
    }
}
