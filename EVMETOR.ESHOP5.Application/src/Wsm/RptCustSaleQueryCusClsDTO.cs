/*
 * Carries one report row per customer and item class. Each property name matches a column alias of
 * the report query; numeric totals are nullable decimals, and profit_per is the text the query
 * produces.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptCustSaleQueryCusClsDTO : BaseReportDTO
    {
        public string sup_no { get; set; }

        public string sup_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public decimal? sml_qty { get; set; }
        public decimal? sml_amt { get; set; }
        public decimal? sub_amt_tax { get; set; }

        public decimal? tax_amt { get; set; }

        public decimal? real_qty { get; set; }
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// return_qty and return_amt hold the RI sums multiplied by -1.
        /// </summary>
        public decimal? return_qty { get; set; }

        public decimal? return_amt { get; set; }

        public decimal? send_qty { get; set; }

        public decimal? send_amt { get; set; }

        public decimal? cost_amt { get; set; }

        public decimal? avg_amt { get; set; }

        public string profit_per { get; set; }
    }
}
