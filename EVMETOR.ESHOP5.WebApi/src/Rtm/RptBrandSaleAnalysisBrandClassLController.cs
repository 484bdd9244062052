/*
 * Binds RptBrandSaleAnalysisBrandClassLDTO to BaseGroupReportController; each controller instance
 * passes its own new RptBrandSaleAnalysisBrandClassLAppService to the base.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptBrandSaleAnalysisBrandClassLController : BaseGroupReportController<RptBrandSaleAnalysisBrandClassLDTO>
    {
        public RptBrandSaleAnalysisBrandClassLController()
            : base(new RptBrandSaleAnalysisBrandClassLAppService())
        {
        }
    }
}
