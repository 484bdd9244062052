/*
 * Binds RptOrderQuerySumDTO to BaseReportController by passing a new RptOrderQuerySumAppService
 * into the base constructor at construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptOrderQuerySumController : BaseReportController<RptOrderQuerySumDTO>
    {
        public RptOrderQuerySumController()
            : base(new RptOrderQuerySumAppService())
        {
        }
    }
}
