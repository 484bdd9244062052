/*
 * Ties RptBrandTargetBrandMonthDTO to BaseReportController and hands the base a new
 * RptBrandTargetBrandMonthAppService on every construction.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptBrandTargetBrandMonthController : BaseReportController<RptBrandTargetBrandMonthDTO>
    {
        public RptBrandTargetBrandMonthController()
            : base(new RptBrandTargetBrandMonthAppService())
        {

        }
    }
}
