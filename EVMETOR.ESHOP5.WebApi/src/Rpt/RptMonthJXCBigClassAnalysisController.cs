/*
 * Binds RptMonthJXCAnalysisDTO, the same DTO the mid-class and group controllers use, to
 * BaseReportController. The base receives either a new RptMonthJXCBigClassAnalysisAppService or an
 * instance given to the second constructor.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using System.Transactions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptMonthJXCBigClassAnalysisController : BaseReportController<RptMonthJXCAnalysisDTO>
    {
        public RptMonthJXCBigClassAnalysisController()
            : base(new RptMonthJXCBigClassAnalysisAppService())
        {

        }
        public RptMonthJXCBigClassAnalysisController(RptMonthJXCBigClassAnalysisAppService appService)
            : base(appService)
        {}
    }
}
