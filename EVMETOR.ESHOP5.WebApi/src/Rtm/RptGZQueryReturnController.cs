/*
 * Binds RptGZQueryReturnDTO to BaseReportController, passing a newly created
 * RptGZQueryReturnAppService to the base constructor on construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptGZQueryReturnController : BaseReportController<RptGZQueryReturnDTO>
    {
        public RptGZQueryReturnController()
            : base(new RptGZQueryReturnAppService())
        {
        }
    }
}
