/*
 * Binds RptMonthJXCAnalysisDTO, which it shares with the big-class and group controllers, to
 * BaseReportController. The base gets either a new RptMonthJXCMidClassAnalysisAppService or an
 * instance passed to the second constructor.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using System.Transactions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptMonthJXCMidClassAnalysisController : BaseReportController<RptMonthJXCAnalysisDTO>
    {
        public RptMonthJXCMidClassAnalysisController()
            : base(new RptMonthJXCMidClassAnalysisAppService())
        {

        }
        public RptMonthJXCMidClassAnalysisController(RptMonthJXCMidClassAnalysisAppService appService)
            : base(appService)
        {
        }
    }
}
