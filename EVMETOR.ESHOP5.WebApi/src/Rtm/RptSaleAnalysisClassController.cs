/*
 * Binds RptSaleAnalysisClassDTO to the grouped BaseGroupReportController, giving the base a new
 * RptSaleAnalysisClassAppService at construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleAnalysisClassController : BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        public RptSaleAnalysisClassController()
            : base(new RptSaleAnalysisClassAppService())
        {
        }
    }
}
