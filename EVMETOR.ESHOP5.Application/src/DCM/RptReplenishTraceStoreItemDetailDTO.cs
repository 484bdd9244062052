/*
 * Declares a result row type that holds branch, item, price, quantity and sheet columns as public
 * auto-properties. It has no behaviour of its own.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using Core;

    /// <summary>
    /// Property names follow the result column names in snake_case, and the type builds on the
    /// shared BaseReportDTO.
    /// </summary>
    public class RptReplenishTraceStoreItemDetailDTO : BaseReportDTO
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

        public string item_size { get; set; }

        public string item_brand { get; set; }

        public string brand_name { get; set; }

        /// <summary>
        /// Prices, amounts and quantities are nullable decimals, so a NULL column leaves the
        /// property empty instead of forcing a zero.
        /// </summary>
        public decimal? price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sub_amt { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? y_stock_qty { get; set; }

        /// <summary>
        /// produce_date is held as a string rather than a DateTime, so no date parsing or
        /// formatting happens in this type.
        /// </summary>
        public string produce_date { get; set; }

        public string item_barcode { get; set; }

        public string main_supcust { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public string unit_no { get; set; }

        public string sheet_no { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// This nullable decimal is the last field of the row, alongside the other numeric columns.
        /// </summary>
        public decimal? last_inprice { get; set; }
    }
}
