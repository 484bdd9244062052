/*
 * Binds RptAoAnalysisDetailDTO to the shared BaseReportController, giving the base a new
 * RptAoAnalysisDetailAppService on every construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptAoAnalysisDetailController : BaseReportController<RptAoAnalysisDetailDTO>
    {
        public RptAoAnalysisDetailController()
            : base(new RptAoAnalysisDetailAppService())
        {
        }
    }
}
