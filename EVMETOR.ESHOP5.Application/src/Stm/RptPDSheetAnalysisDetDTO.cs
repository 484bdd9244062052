/*
 * Holds one line of the stocktake detail report. Each property name matches a column alias in the
 * SELECT built by RptPDSheetAnalysisDetAppService. check_qty, balance_qty and check_amt are values
 * that query derives rather than reads directly.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisDetDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }

        public string check_no { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? check_qty { get; set; }
        /// <summary>
        /// Counted minus book quantity, with a missing side taken as zero, so it has a value even
        /// when one side is NULL; check_amt can still be NULL.
        /// </summary>
        public decimal? balance_qty { get; set; }
        public string process_status { get; set; }
        public decimal? check_amt { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
    }
}
