/*
 * Holds one row of the per-item arrival report. Its names match the item service's aliases, and
 * every measure is a nullable decimal.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptArrivalRateItemDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? plus_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? unreal_qty { get; set; }
        public decimal? unreal_amt { get; set; }

        /// <summary>
        /// Holds order_qty divided by real_qty for the item, or 0 when real_qty totals 0.
        /// </summary>
        public decimal? real_rat { get; set; }
    }
}
