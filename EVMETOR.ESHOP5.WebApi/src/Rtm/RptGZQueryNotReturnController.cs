/*
 * Binds RptGZQueryNotReturnDTO to BaseReportController, passing a newly created
 * RptGZQueryNotReturnAppService to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptGZQueryNotReturnController : BaseReportController<RptGZQueryNotReturnDTO>
    {
        public RptGZQueryNotReturnController()
            : base(new RptGZQueryNotReturnAppService())
        {
        }
    }
}
