/*
 * Connects RptDayProfitAnalysisClassDTO to BaseReportController and gives the base a fresh
 * RptDayProfitAnalysisClassAppService for each controller instance.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptDayProfitAnalysisClassController : BaseReportController<RptDayProfitAnalysisClassDTO>
    {
        public RptDayProfitAnalysisClassController()
            : base(new RptDayProfitAnalysisClassAppService())
        {

        }
    }
}
