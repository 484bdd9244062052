/*
 * Report row with two name columns plus a decimal quantity and a decimal amount, on top of the
 * fields inherited from BaseReportDTO.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurDimensionAnalysisDTO : BaseReportDTO
    {
        public string name_1 { get; set; }
        public string name_2 { get; set; }
        public decimal pi_qty { get; set; }
        public decimal pi_amt { get; set; }
    }
}
