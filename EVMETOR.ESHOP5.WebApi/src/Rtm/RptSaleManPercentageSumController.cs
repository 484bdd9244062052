/*
 * Binds RptSaleManPercentageSumDTO to BaseReportController, handing the base a new
 * RptSaleManPercentageSumAppService whenever the controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleManPercentageSumController : BaseReportController<RptSaleManPercentageSumDTO>
    {
        public RptSaleManPercentageSumController()
            : base(new RptSaleManPercentageSumAppService())
        {
        }
    }
}
