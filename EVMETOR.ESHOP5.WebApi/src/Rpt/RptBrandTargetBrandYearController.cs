/*
 * Ties RptBrandTargetBrandYearDTO to BaseReportController and hands the base a new
 * RptBrandTargetBrandYearAppService on every construction.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptBrandTargetBrandYearController : BaseReportController<RptBrandTargetBrandYearDTO>
    {
        public RptBrandTargetBrandYearController()
            : base(new RptBrandTargetBrandYearAppService())
        {

        }
    }
}
