/*
 * Connects RptDayProfitAnalysisBrandDTO to BaseReportController and gives the base a fresh
 * RptDayProfitAnalysisBrandAppService for each controller instance.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptDayProfitAnalysisBrandController : BaseReportController<RptDayProfitAnalysisBrandDTO>
    {
        public RptDayProfitAnalysisBrandController()
            : base(new RptDayProfitAnalysisBrandAppService())
        {

        }
    }
}
