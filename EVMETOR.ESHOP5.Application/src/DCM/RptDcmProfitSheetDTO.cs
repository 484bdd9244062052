/*
 * Row of the per-line profit sheet: sending and receiving branches, sheet and item, quantity,
 * amount, cost, profit and profit ratio.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptDcmProfitSheetDTO : BaseReportDTO
    {
        public string fbranch_no { get; set; }
        public string fbranch_name { get; set; }
        public string tbranch_no { get; set; }
        public string tbranch_name { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        /// <summary>
        /// Quantity and amounts are negative for DI and MI lines, while the sign of profit_per does
        /// not depend on direction.
        /// </summary>
        public decimal? real_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? cost_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_per { get; set; }
 
    }
}
