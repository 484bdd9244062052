/*
 * Binds RptSalemanCommissionsItemSumDTO to BaseReportController, with a fresh
 * RptSalemanCommissionsItemSumAppService passed to the base constructor each time.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSalemanCommissionsItemSumController : BaseReportController<RptSalemanCommissionsItemSumDTO>
    {
        public RptSalemanCommissionsItemSumController()
            : base(new RptSalemanCommissionsItemSumAppService())
        {
        }
    }
}
