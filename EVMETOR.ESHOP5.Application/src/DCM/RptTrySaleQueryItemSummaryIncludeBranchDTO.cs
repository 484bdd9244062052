/*
 * Row shape of the per-branch item sales summary. The branch, item, price and sale_rate properties
 * take the columns of the app service's SaleSelect. The quantity and amount properties match the
 * aliases of its SUM list.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySaleQueryItemSummaryIncludeBranchDTO:BaseReportDTO
    {
        // 各门店商品销售统计
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// All numbers are nullable decimals, so absent values stay null rather than 0.
        /// </summary>
        public decimal? source_price { get; set; }
        public decimal? sale_price { get; set; }
        /// <summary>
        /// Holds sale_price / source_price, which the query sets to 0 when source_price is 0.
        /// </summary>
        public decimal? sale_rate { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_amt { get; set; }
        public decimal? giv_qty { get; set; }
        public decimal? giv_amt { get; set; }
        public decimal? dct_amt { get; set; }
        public decimal? sum_qty { get; set; }
        public decimal? sum_amt { get; set; }
        public string item_subno { get; set; }
        public string item_subname { get; set; }
        public string unit_no { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_size { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
    }
}
