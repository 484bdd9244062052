/*
 * Carries one row of the historical stock report: branch, category, item, supplier, brand and
 * season descriptors as strings, and quantities and amounts as nullable decimals. Every decimal
 * property has a matching alias in RptHistoricalStockAppService's sum fragment.
 * RptHistoricalStockGridColumnCtrl names the amount properties as fields when it builds
 * price-restricted columns.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt {
    public class RptHistoricalStockDTO : BaseReportDTO {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// The grid titles init_amt as the opening cost amount and settle_amt as the closing
        /// amount. Both columns appear only when the init_settle_price setting is "1".
        /// </summary>
        public decimal? init_qty { get; set; }
        public decimal? init_amt { get; set; }
        public decimal? init_amt2 { get; set; }
        /// <summary>
        /// The grid shows pi_amt, so_amt, pos_amt and pos_ret_amt as the purchase, wholesale, pos
        /// and pos return amounts, each behind its own price right.
        /// </summary>
        public decimal? pi_qty { get; set; }
        public decimal? pi_amt { get; set; }
        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? pos_qty { get; set; }
        public decimal? pos_amt { get; set; }
        public decimal? pos_ret_qty { get; set; }
        public decimal? pos_ret_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? mi_qty { get; set; }
        public decimal? mi_amt { get; set; }
        public decimal? mo_qty { get; set; }
        public decimal? mo_amt { get; set; }
        public decimal? oo_qty { get; set; }
        public decimal? oo_amt { get; set; }
        /// <summary>
        /// mo_cost_amt is the transfer-out cost the grid shows beside mo_amt, and it is gated like
        /// init_amt.
        /// </summary>
        public decimal? mo_cost_amt { get; set; }
        public decimal? settle_qty { get; set; }
        public decimal? settle_amt { get; set; }
        public decimal? settle_amt2 { get; set; }

        public decimal? compute_settle_amt { get; set; }//计管成本属性
        public decimal? avg_profit_amt { get; set; }
        public string item_sup_flag { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string year_no { get; set; }
        public string season_name { get; set; }
        public string brand_name { get; set; }
        public string item_brand { get; set; }
        public string main_supcust { get; set; }
        public string sup_name { get; set; }
	}
}
