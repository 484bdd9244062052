/*
 * Binds RptCashierBillPOSDTO to BaseReportController, handing the base a new
 * RptCashierBillPOSAppService whenever the controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptCashierBillPOSController : BaseReportController<RptCashierBillPOSDTO>
    {
        public RptCashierBillPOSController()
            : base(new RptCashierBillPOSAppService())
        {
        }
    }
}
