/*
 * Binds RptBranchSaleSummaryItemDTO to BaseReportController. The parameterless constructor builds
 * its own service; the second one takes an existing RptBranchSaleSummaryItemAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptBranchSaleSummaryItemController : BaseReportController<RptBranchSaleSummaryItemDTO>
    {
        public RptBranchSaleSummaryItemController()
            : base(new RptBranchSaleSummaryItemAppService())
        {

        }
        public RptBranchSaleSummaryItemController(RptBranchSaleSummaryItemAppService appService)
            : base(appService)
        { }
    }
}
