/*
 * Binds RptLuggageQuerySumDTO to BaseReportController, with the base receiving a fresh
 * RptLuggageQuerySumAppService for each controller instance.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptLuggageQuerySumController : BaseReportController<RptLuggageQuerySumDTO>
    {
        public RptLuggageQuerySumController()
            : base(new RptLuggageQuerySumAppService())
        {
        }
    }
}
