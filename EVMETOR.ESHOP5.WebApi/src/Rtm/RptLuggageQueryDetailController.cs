/*
 * Binds RptLuggageQueryDetailDTO to BaseReportController, with the base constructor receiving a
 * fresh RptLuggageQueryDetailAppService for each controller instance.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptLuggageQueryDetailController : BaseReportController<RptLuggageQueryDetailDTO>
    {
        public RptLuggageQueryDetailController()
            : base(new RptLuggageQueryDetailAppService())
        {
        }
    }
}
