/*
 * Ties RptSaleSummaryBigClassDTO to BaseReportController and passes the base a new
 * RptSaleSummaryBigClassAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSaleSummaryBigClassController : BaseReportController<RptSaleSummaryBigClassDTO>
    {
        public RptSaleSummaryBigClassController()
            : base(new RptSaleSummaryBigClassAppService())
        {

        }
    }
}
