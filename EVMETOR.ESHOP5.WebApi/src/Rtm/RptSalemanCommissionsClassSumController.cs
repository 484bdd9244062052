/*
 * Binds RptSalemanCommissionsClassSumDTO to BaseReportController, with a fresh
 * RptSalemanCommissionsClassSumAppService passed to the base constructor each time.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSalemanCommissionsClassSumController : BaseReportController<RptSalemanCommissionsClassSumDTO>
    {
        public RptSalemanCommissionsClassSumController()
            : base(new RptSalemanCommissionsClassSumAppService())
        {
        }
    }
}
