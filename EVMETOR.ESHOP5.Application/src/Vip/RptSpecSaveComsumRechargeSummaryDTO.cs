/*
 * Holds one per-branch summary row of consumed and real amounts; here ope_date is a plain string,
 * not a converted DateTime.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumRechargeSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? consum_amt { get; set; }
        public decimal? real_amt { get; set; }
        public string ope_date { get; set; }
    }
}
