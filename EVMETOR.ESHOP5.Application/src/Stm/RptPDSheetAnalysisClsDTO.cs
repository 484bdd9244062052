/*
 * Holds one row of a stocktake analysis report keyed by branch and item class. It carries stock,
 * counted and difference quantities, purchase and sale amounts, and purchase and sale prices, all
 * as nullable decimals, and adds no logic to BaseReportDTO.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisClsDTO :BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? check_qty { get; set; }
        public decimal? balance_qty { get; set; }
        public decimal? in_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? salePrice { get; set; }
        public decimal? inPrice { get; set; }
    }
}
