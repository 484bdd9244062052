/*
 * Binds RptCashierBillCasherDTO to BaseReportController, handing the base a new
 * RptCashierBillCasherAppService whenever the controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptCashierBillCasherController : BaseReportController<RptCashierBillCasherDTO>
    {
        public RptCashierBillCasherController()
            : base(new RptCashierBillCasherAppService())
        {
        }
    }
}
