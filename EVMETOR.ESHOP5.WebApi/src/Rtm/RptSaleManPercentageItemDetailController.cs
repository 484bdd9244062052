/*
 * Binds RptSaleManPercentageItemDetailDTO to BaseReportController, handing the base a new
 * RptSaleManPercentageItemDetailAppService whenever the controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleManPercentageItemDetailController : BaseReportController<RptSaleManPercentageItemDetailDTO>
    {
        public RptSaleManPercentageItemDetailController()
            : base(new RptSaleManPercentageItemDetailAppService())
        {
        }
    }
}
