/*
 * Row type for the breakage summary queries; its property names match the SQL column aliases, and
 * of these queries only the grouped one selects reason.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptBreakageQuerySumDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public string reason { get; set; }
    }
}
