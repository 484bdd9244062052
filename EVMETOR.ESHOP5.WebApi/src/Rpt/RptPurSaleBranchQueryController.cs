/*
 * Connects RptPurSaleBranchQueryDTO to BaseReportController using a new
 * RptPurSaleBranchQueryAppservice.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptPurSaleBranchQueryController : BaseReportController<RptPurSaleBranchQueryDTO>
    {
        public RptPurSaleBranchQueryController()
            : base(new RptPurSaleBranchQueryAppservice())
        {

        }
    }
}
