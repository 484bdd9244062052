/*
 * Binds RptLuggageQueryQtyDTO to BaseReportController, with the base receiving a fresh
 * RptLuggageQueryQtyAppService for each controller instance.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptLuggageQueryQtyController : BaseReportController<RptLuggageQueryQtyDTO>
    {
        public RptLuggageQueryQtyController()
            : base(new RptLuggageQueryQtyAppService())
        {
        }
    }
}
