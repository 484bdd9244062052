/*
 * Binds RptSalemanCommissionsBrandDTO to BaseReportController, with a fresh
 * RptSalemanCommissionsBrandAppService passed to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSalemanCommissionsBrandController : BaseReportController<RptSalemanCommissionsBrandDTO>
    {
        public RptSalemanCommissionsBrandController()
            : base(new RptSalemanCommissionsBrandAppService())
        {
        }
    }
}
