/*
 * Reuses RptBranchTargetBranchMonthDTO, the branch month DTO, but pairs it with a new
 * RptWarehouseTargetMonthAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptWarehouseTargetMonthController : BaseReportController<RptBranchTargetBranchMonthDTO>
    {
        public RptWarehouseTargetMonthController()
            : base(new RptWarehouseTargetMonthAppService())
        {

        }
    }
}
