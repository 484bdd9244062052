/*
 * Passes a new RptDaySumAndGrossProfitAnalysisSumAppService to BaseReportController for
 * RptDaySumAndGrossProfitAnalysisSumDTO. The class declares nothing beyond this constructor, so
 * its behavior comes from the base.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptDaySumAndGrossProfitAnalysisSumController : BaseReportController<RptDaySumAndGrossProfitAnalysisSumDTO>
    {
        public RptDaySumAndGrossProfitAnalysisSumController()
            : base(new RptDaySumAndGrossProfitAnalysisSumAppService())
        {
        }
    }
}
