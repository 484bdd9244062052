/*
 * Ties RptSaleSummaryBrandDTO to BaseReportController and passes the base a new
 * RptSaleSummaryBrandAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSaleSummaryBrandController : BaseReportController<RptSaleSummaryBrandDTO>
    {
        public RptSaleSummaryBrandController()
            : base(new RptSaleSummaryBrandAppService())
        {

        }
    }
}
