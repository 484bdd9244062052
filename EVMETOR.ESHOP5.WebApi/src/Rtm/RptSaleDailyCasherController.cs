/*
 * Binds RptSaleDailyCasherDTO to BaseReportController and passes the base a new
 * RptSaleDailyCasherAppService when constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleDailyCasherController : BaseReportController<RptSaleDailyCasherDTO>
    {
        public RptSaleDailyCasherController()
            : base(new RptSaleDailyCasherAppService())
        {
        }
    }
}
