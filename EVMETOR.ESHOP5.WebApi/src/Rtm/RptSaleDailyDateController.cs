/*
 * Binds RptSaleDailyDateDTO to BaseReportController and passes the base a new
 * RptSaleDailyDateAppService when constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleDailyDateController : BaseReportController<RptSaleDailyDateDTO>
    {
        public RptSaleDailyDateController()
            : base(new RptSaleDailyDateAppService())
        {
        }
    }
}
