/*
 * Binds RptSaleManPercentageClassSumDTO to BaseReportController, handing the base a new
 * RptSaleManPercentageClassSumAppService whenever the controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleManPercentageClassSumController : BaseReportController<RptSaleManPercentageClassSumDTO>
    {
        public RptSaleManPercentageClassSumController()
            : base(new RptSaleManPercentageClassSumAppService())
        {
        }
    }
}
