/*
 * Holds one row of the customer sales detail report. Its property names repeat the column aliases
 * of the report query. Quantities and amounts are nullable decimals, while profit_per is a string
 * because the query returns it as varchar.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptCustSaleQueryDetailDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }

        public string sup_name { get; set; }

        public string supcust_clsno { get; set; }

        public string supclsno_name { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_barcode { get; set; }

        public string color_id { get; set; }

        public string size_id { get; set; }

        public string color_name { get; set; }

        public string size_name { get; set; }

        public string year_no { get; set; }

        public string season_no { get; set; }

        public string season_name { get; set; }

        /// <summary>
        /// produce_date and valid_date come back as yyyy-mm-dd text, because style 121 is cut to
        /// ten characters by varchar(10).
        /// </summary>
        public string produce_date { get; set; }

        public string valid_date { get; set; }

        public decimal? sml_qty { get; set; }

        public decimal? sml_amt { get; set; }

        public decimal? sub_amt_tax { get; set; }

        public decimal? tax_amt { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? sub_amt { get; set; }

        /// <summary>
        /// return_qty and return_amt are the RI sums multiplied by -1, so returns of positive
        /// quantities show as negative values.
        /// </summary>
        public decimal? return_qty { get; set; }

        public decimal? return_amt { get; set; }

        public decimal? send_qty { get; set; }

        public decimal? send_amt { get; set; }

        public decimal? cost_amt { get; set; }

        public decimal? avg_amt { get; set; }

        /// <summary>
        /// Holds text such as '0.25', or '0' when sml_amt is zero. HandleExportSumDatas rewrites it
        /// as a percentage string on the row it receives.
        /// </summary>
        public string profit_per { get; set; }

    }
}
