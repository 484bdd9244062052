/*
 * Ties RptCLSTargetCLSYearDTO to BaseReportController by passing a new
 * RptCLSTargetCLSYearAppService to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptCLSTargetCLSYearController : BaseReportController<RptCLSTargetCLSYearDTO>
    {
        public RptCLSTargetCLSYearController()
            : base(new RptCLSTargetCLSYearAppService())
        {

        }
    }
}
