/*
 * Binds RptCashierDiscountDTO to BaseReportController, handing the base a new
 * RptCashierDiscountAppService whenever the controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptCashierDiscountController : BaseReportController<RptCashierDiscountDTO>
    {
        public RptCashierDiscountController()
            : base(new RptCashierDiscountAppService())
        {
        }
    }
}
