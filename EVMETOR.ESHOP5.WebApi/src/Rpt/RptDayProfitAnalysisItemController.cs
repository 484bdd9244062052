/*
 * Connects RptDayProfitAnalysisItemDTO to BaseReportController and gives the base a fresh
 * RptDayProfitAnalysisItemAppService for each controller instance.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptDayProfitAnalysisItemController : BaseReportController<RptDayProfitAnalysisItemDTO>
    {
        public RptDayProfitAnalysisItemController()
            : base(new RptDayProfitAnalysisItemAppService())
        {

        }
    }
}
