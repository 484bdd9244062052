/*
 * Holds one row of the category arrival report. The property names match the column aliases
 * selected by RptArrivalRateClassAppService, including the name from dbo.fn_get_cls_name.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
   public class RptArrivalRateClassDTO: EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? plus_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? unreal_qty { get; set; }
        public decimal? unreal_amt { get; set; }
        /// <summary>
        /// Holds order_qty divided by real_qty, or 0 when real_qty totals 0.
        /// </summary>
        public decimal? real_rat { get; set; }
    }
}
