/*
 * Binds RptProfitAnalysisClassDTO to the grouped BaseGroupReportController, passing a new
 * RptProfitAnalysisClassAppService to the base on construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptProfitAnalysisClassController : BaseGroupReportController<RptProfitAnalysisClassDTO>
    {
        public RptProfitAnalysisClassController()
            : base(new RptProfitAnalysisClassAppService())
        {
        }
    }
}
