/*
 * Binds RptAoAnalysisSummaryDTO to BaseReportController and hands the base a freshly created
 * RptAoAnalysisSummaryAppSerivce instance.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptAoAnalysisSummaryController : BaseReportController<RptAoAnalysisSummaryDTO>
    {
        public RptAoAnalysisSummaryController()
            : base(new RptAoAnalysisSummaryAppSerivce())
        {
        }
    }
}
