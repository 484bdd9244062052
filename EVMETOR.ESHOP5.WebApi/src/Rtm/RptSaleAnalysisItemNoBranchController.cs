/*
 * Binds RptSaleAnalysisItemNoBranchDTO to the plain BaseReportController rather than the grouped
 * one, passing a new RptSaleAnalysisItemNoBranchAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleAnalysisItemNoBranchController : BaseReportController<RptSaleAnalysisItemNoBranchDTO>
    {
        public RptSaleAnalysisItemNoBranchController()
            : base(new RptSaleAnalysisItemNoBranchAppService())
        {
        }
    }
}
