/*
 * Ties RptMonthJXCClassAnalysisDTO to BaseReportController by giving the base a new
 * RptMonthJXCClassAnalysisAppService. No other members are declared here.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptMonthJXCClassAnalysisController : BaseReportController<RptMonthJXCClassAnalysisDTO>
    {
        public RptMonthJXCClassAnalysisController()
            : base(new RptMonthJXCClassAnalysisAppService())
        {

        }
    }
}
