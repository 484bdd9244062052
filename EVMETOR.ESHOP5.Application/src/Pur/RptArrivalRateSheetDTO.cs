/*
 * Holds one row of the per-sheet arrival report. It carries category, item and sheet keys, the
 * same nullable quantity and amount measures as the other arrival reports, and the supplier number
 * and name. It also has string fields po_workdate, UsedByPI, pi_workdate and pi_remark, which are
 * carried as text rather than as dates.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptArrivalRateSheetDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {

        public string item_clsno { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }


        public string sheet_no { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? plus_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? unreal_qty { get; set; }
        public decimal? unreal_amt { get; set; }
        public decimal? real_rat { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string po_workdate { get; set; }
        public string UsedByPI { get; set; }
        public string pi_workdate { get; set; }
        public string pi_remark { get; set; }

    }
}
