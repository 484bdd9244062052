/*
 * Binds RptSaleAnalysisBrandDTO to the grouped BaseGroupReportController, giving the base a new
 * RptSaleAnalysisBrandAppService at construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleAnalysisBrandController : BaseGroupReportController<RptSaleAnalysisBrandDTO>
    {
        public RptSaleAnalysisBrandController()
            : base(new RptSaleAnalysisBrandAppService())
        {
        }
    }
}
