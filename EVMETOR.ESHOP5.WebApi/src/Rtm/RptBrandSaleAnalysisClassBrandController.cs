/*
 * Binds RptBrandSaleAnalysisClassBrandDTO to BaseGroupReportController, supplying a new
 * RptBrandSaleAnalysisClassBrandAppService through the base constructor on each construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptBrandSaleAnalysisClassBrandController : BaseGroupReportController<RptBrandSaleAnalysisClassBrandDTO>
    {
        public RptBrandSaleAnalysisClassBrandController()
            : base(new RptBrandSaleAnalysisClassBrandAppService())
        {
        }
    }
}
