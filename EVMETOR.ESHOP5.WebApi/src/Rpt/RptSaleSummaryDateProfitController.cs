/*
 * Ties RptSaleSummaryDateProfitDTO to BaseReportController and passes the base a new
 * RptSaleSummaryDateProfitAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSaleSummaryDateProfitController : BaseReportController<RptSaleSummaryDateProfitDTO>
    {
        public RptSaleSummaryDateProfitController()
            : base(new RptSaleSummaryDateProfitAppService())
        {

        }
    }
}
