/*
 * Extends the item sales summary row with a warehouse number, warehouse name and stock quantity.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptNewItemSaleWhSummaryDTO : RptNewItemSaleSummaryDTO
    {
        public string wh_no { get; set; }
        public string wh_name { get; set; }
        public decimal? stock_qty { get; set; }
    }
}
