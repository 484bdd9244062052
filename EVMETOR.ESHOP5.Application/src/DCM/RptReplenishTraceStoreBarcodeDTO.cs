/*
 * Holds one row of the barcode replenishment report, with properties named like the query's output
 * columns.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptReplenishTraceStoreBarcodeDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string brand_name { get; set; }
        public decimal? real_qty { get; set; }
        /// <summary>
        /// When no matching barcode stock row exists, the query returns 0 rather than null.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public string main_supcust { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        /// <summary>
        /// When no 'PI' flow row exists, the query returns 0.00 rather than null.
        /// </summary>
        public decimal? last_inprice { get; set; }
    }
}
