/*
 * Binds RptGZQuerySumDTO to BaseReportController, passing a newly created RptGZQuerySumAppService
 * to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptGZQuerySumController : BaseReportController<RptGZQuerySumDTO>
    {
        public RptGZQuerySumController()
            : base(new RptGZQuerySumAppService())
        {
        }
    }
}
