using EVMETOR.ESHOP5.Application.Admin;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.WebApi.Report;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class FLSheetReportSummaryController : BaseReportController<FLSheetReportSummaryDTO>
    {
        /// <summary>
        /// A new summary app service is created per controller instance, with no injection.
        /// </summary>
        public FLSheetReportSummaryController() : base(new FLSheetReportSummaryAppService())
        {
        }
    }
}
