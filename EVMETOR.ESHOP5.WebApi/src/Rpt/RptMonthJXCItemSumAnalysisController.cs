/*
 * Binds RptMonthJXCItemSumAnalysisDTO to BaseReportController. The parameterless constructor
 * creates its own RptMonthJXCItemSumAnalysisAppService, while the other constructor forwards one
 * supplied by the caller.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptMonthJXCItemSumAnalysisController : BaseReportController<RptMonthJXCItemSumAnalysisDTO>
    {
        public RptMonthJXCItemSumAnalysisController():
            base(new RptMonthJXCItemSumAnalysisAppService())
        { }

        public RptMonthJXCItemSumAnalysisController(RptMonthJXCItemSumAnalysisAppService appService)
            : base(appService)
        {
        }
    }
}
