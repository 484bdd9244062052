/*
 * Binds RptBrandSaleAnalysisBrandClassDTO to the grouped BaseGroupReportController, passing a new
 * RptBrandSaleAnalysisBrandClassAppService to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptBrandSaleAnalysisBrandClassController : BaseGroupReportController<RptBrandSaleAnalysisBrandClassDTO>
    {
        public RptBrandSaleAnalysisBrandClassController()
            : base(new RptBrandSaleAnalysisBrandClassAppService())
        {
        }
    }
}
