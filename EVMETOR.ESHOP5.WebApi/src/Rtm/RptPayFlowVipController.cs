/*
 * Binds RptPayFlowVipDTO to BaseReportController, handing the base a new RptPayFlowVipAppService
 * at construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptPayFlowVipController : BaseReportController<RptPayFlowVipDTO>
    {
        public RptPayFlowVipController()
            : base(new RptPayFlowVipAppService())
        {
        }
    }
}
