/*
 * Ties RptCLSTargetCLSMonthDTO to BaseReportController by passing a new
 * RptCLSTargetCLSMonthAppService to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptCLSTargetCLSMonthController : BaseReportController<RptCLSTargetCLSMonthDTO>
    {
        public RptCLSTargetCLSMonthController()
            : base(new RptCLSTargetCLSMonthAppService())
        {

        }
    }
}
