/*
 * Reuses RptBranchTargetBranchYearDTO, the branch year DTO, but pairs it with a new
 * RptWarehouseTargetYearAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptWarehouseTargetYearController : BaseReportController<RptBranchTargetBranchYearDTO>
    {
        public RptWarehouseTargetYearController()
            : base(new RptWarehouseTargetYearAppService())
        {

        }
    }
}
