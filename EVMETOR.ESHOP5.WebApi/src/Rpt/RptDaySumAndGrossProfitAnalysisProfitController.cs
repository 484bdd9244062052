/*
 * Passes a new RptDaySumAndGrossProfitAnalysisProfitAppService to BaseReportController for
 * RptDaySumAndGrossProfitAnalysisProfitDTO. The class adds no members of its own, so all of its
 * behavior comes from the base.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptDaySumAndGrossProfitAnalysisProfitController : BaseReportController<RptDaySumAndGrossProfitAnalysisProfitDTO>
    {
        public RptDaySumAndGrossProfitAnalysisProfitController()
            : base(new RptDaySumAndGrossProfitAnalysisProfitAppService())
        {

        }
    }
}
