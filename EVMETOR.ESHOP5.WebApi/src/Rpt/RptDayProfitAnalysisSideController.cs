/*
 * Connects RptDayProfitAnalysisSideDTO to BaseReportController and gives the base a fresh
 * RptDayProfitAnalysisSideAppService for each controller instance.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptDayProfitAnalysisSideController : BaseReportController<RptDayProfitAnalysisSideDTO>
    {
        public RptDayProfitAnalysisSideController()
            : base(new RptDayProfitAnalysisSideAppService())
        {

        }
    }
}
