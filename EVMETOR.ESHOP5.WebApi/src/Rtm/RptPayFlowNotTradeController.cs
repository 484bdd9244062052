/*
 * Binds RptPayFlowNotTradeDTO to BaseReportController by passing a new
 * RptPayFlowNotTradeAppService into the base constructor at construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptPayFlowNotTradeController : BaseReportController<RptPayFlowNotTradeDTO>
    {
        public RptPayFlowNotTradeController()
            : base(new RptPayFlowNotTradeAppService())
        {
        }
    }
}
