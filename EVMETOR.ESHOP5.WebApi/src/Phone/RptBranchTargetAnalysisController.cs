/*
 * Binds BasePhoneReportController, typed to RptBranchTargetAnalysisDTO, to a new
 * RptBranchTargetAnalysisAppservice and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptBranchTargetAnalysisController : BasePhoneReportController<RptBranchTargetAnalysisDTO>
    {
        public RptBranchTargetAnalysisController() : base(new RptBranchTargetAnalysisAppservice())
        {
        }
    }
}
