/*
 * Connects RptDaysumAnalysisDTO to BaseReportController through a new RptDaysumAnalysisAppService.
 * The class declares only this constructor and inherits all request handling.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptDaysumAnalysisController : BaseReportController<RptDaysumAnalysisDTO>
    {
        public RptDaysumAnalysisController()
            : base(new RptDaysumAnalysisAppService())
        {

        }
    }
}
