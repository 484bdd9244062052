/*
 * Serves the month JXC analysis report by giving an app service, either new or supplied, to the
 * shared report controller base.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.WebApi;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptMonthJXCAnalysisController : BaseReportController<RptMonthJXCAnalysisDTO>
    {
        public RptMonthJXCAnalysisController() : base(new RptMonthJXCAnalysisAppService()) { }

        /// <summary>
        /// Overload for callers that already hold an app service instance, instead of creating a
        /// fresh one.
        /// </summary>
        public RptMonthJXCAnalysisController(RptMonthJXCAnalysisAppService appService) : base(appService) {

        }
    }
}
