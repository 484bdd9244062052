/*
 * Holds one row of the branch stock report, with properties named after the column aliases of the
 * SQL built in RptBranchStockQueryAppService. Quantities, prices and amounts are nullable decimals
 * because prices come from a LEFT JOIN and may be NULL.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptBranchStockQueryDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
        /// <summary>
        /// Holds the four-character branch prefix the stock rows were grouped under, not the raw
        /// stock branch code.
        /// </summary>
        public string branch_no { get; set; }

        public decimal? stock_qty { get; set; }
        /// <summary>
        /// Transit quantity from the DO/MD subquery; sum_stock_qty is stock_qty plus this, with
        /// missing transit counted as 0.
        /// </summary>
        public decimal? dcm_otw_qty { get; set; }
        public decimal? sum_stock_qty { get; set; }

        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_subname { get; set; }
        public string item_clsno { get; set; }
        public string item_brand { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public string item_rem { get; set; }
        public string item_supcust { get; set; }
        public string product_area { get; set; }
        public string exec_standard { get; set; }
        public string item_level { get; set; }
        public string year_no { get; set; }

        public string branch_name { get; set; }
        public string branch_clsno { get; set; }

        public string color_name { get; set; }
        public string size_name { get; set; }
        public string item_clsname { get; set; }
        public string item_brandname { get; set; }
        public string sup_name { get; set; }
        public string fabric_name { get; set; }
        public string branch_clsname { get; set; }
        public string season_name { get; set; }

        /// <summary>
        /// Each amount is its unit price times stock_qty; notax_amt is cost_amt divided by one plus
        /// the item's purchase tax.
        /// </summary>
        public decimal? cost_price { get; set; }
        public decimal? cost_amt { get; set; }
        public decimal? base_price { get; set; }
        public decimal? base_amt { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_amt { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? scheme_amt { get; set; }
        public decimal? notax_amt { get; set; }
    }
}
