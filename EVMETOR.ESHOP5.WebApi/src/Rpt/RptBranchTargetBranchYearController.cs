/*
 * Ties RptBranchTargetBranchYearDTO to BaseReportController and hands the base a new
 * RptBranchTargetBranchYearAppService on every construction.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptBranchTargetBranchYearController : BaseReportController<RptBranchTargetBranchYearDTO>
    {
        public RptBranchTargetBranchYearController()
            : base(new RptBranchTargetBranchYearAppService())
        {

        }
    }
}
