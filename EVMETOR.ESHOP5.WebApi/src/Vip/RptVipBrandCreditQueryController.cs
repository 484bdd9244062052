/*
 * Binds the brand credit report service to the base report controller with no overrides.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipBrandCreditQueryController : BaseReportController<RptVipBrandCreditQueryDTO>
    {
        public RptVipBrandCreditQueryController() : base(new RptVipBrandCreditQueryAppService()) { }
    }
}
