/*
 * Ties RptBranchTargetBranchMonthDTO to BaseReportController and hands the base a new
 * RptBranchTargetBranchMonthAppService on every construction.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptBranchTargetBranchMonthController : BaseReportController<RptBranchTargetBranchMonthDTO>
    {
        public RptBranchTargetBranchMonthController()
            : base(new RptBranchTargetBranchMonthAppService())
        {

        }
    }
}
