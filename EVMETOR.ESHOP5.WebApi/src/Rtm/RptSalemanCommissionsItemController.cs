/*
 * Binds RptSalemanCommissionsItemDTO to BaseReportController, with a fresh
 * RptSalemanCommissionsItemAppService passed to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSalemanCommissionsItemController : BaseReportController<RptSalemanCommissionsItemDTO>
    {
        public RptSalemanCommissionsItemController()
            : base(new RptSalemanCommissionsItemAppService())
        {
        }
    }
}
