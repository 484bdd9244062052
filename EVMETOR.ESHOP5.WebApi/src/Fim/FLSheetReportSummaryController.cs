/*
 * Same pattern as the detail controller, typed on the summary DTO and summary service.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class FLSheetReportSummaryController : BaseReportController<FLSheetReportSummaryDTO>
    {
        public FLSheetReportSummaryController() : base(new FLSheetReportSummaryAppService())
        {
        }
    }
}
