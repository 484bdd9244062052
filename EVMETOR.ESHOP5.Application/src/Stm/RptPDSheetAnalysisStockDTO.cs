/*
 * Plain row shape for a per-branch, per-sheet, per-item stock report. It carries unit prices,
 * stock_qty, check_qty and balance_qty, along with class and brand codes and their names. It
 * extends BaseReportDTO and has no logic.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisStockDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// Prices and quantities are nullable, so a missing value stays null rather than being read
        /// as zero.
        /// </summary>
        public decimal? in_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? check_qty { get; set; }
        public decimal? balance_qty { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
    }
}
