/*
 * Binds RptSaleManPercentageBrandSumDTO to BaseReportController, handing the base a new
 * RptSaleManPercentageBrandSumAppService whenever the controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleManPercentageBrandSumController : BaseReportController<RptSaleManPercentageBrandSumDTO>
    {
        public RptSaleManPercentageBrandSumController()
            : base(new RptSaleManPercentageBrandSumAppService())
        {
        }
    }
}
