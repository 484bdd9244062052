/*
 * Binds RptSalemanCommissionsBrandSumDTO to BaseReportController, with a fresh
 * RptSalemanCommissionsBrandSumAppService passed to the base constructor each time.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSalemanCommissionsBrandSumController : BaseReportController<RptSalemanCommissionsBrandSumDTO>
    {
        public RptSalemanCommissionsBrandSumController()
            : base(new RptSalemanCommissionsBrandSumAppService())
        {
        }
    }
}
