/*
 * Ties RptMonthJXCBrandAnalysisDTO to BaseReportController by giving the base a new
 * RptMonthJXCBrandAnalysisAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptMonthJXCBrandAnalysisController : BaseReportController<RptMonthJXCBrandAnalysisDTO>
    {
        public RptMonthJXCBrandAnalysisController()
            : base(new RptMonthJXCBrandAnalysisAppService())
        {

        }
    }
}
