/*
 * Binds RptCustomerConsumePOSDTO to BaseReportController; the base receives a new
 * RptCustomerConsumePOSAppService each time this controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptCustomerConsumePOSController : BaseReportController<RptCustomerConsumePOSDTO>
    {
        public RptCustomerConsumePOSController()
            : base(new RptCustomerConsumePOSAppService())
        {
        }
    }
}
