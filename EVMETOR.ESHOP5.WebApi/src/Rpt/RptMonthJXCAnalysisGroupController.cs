/*
 * Pairs RptMonthJXCAnalysisDTO with BaseGroupReportController, passing a new
 * RptMonthJXCAnalysisGroupAppService to the base.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptMonthJXCAnalysisGroupController : BaseGroupReportController<RptMonthJXCAnalysisDTO>
    {
        public RptMonthJXCAnalysisGroupController()
            : base(new RptMonthJXCAnalysisGroupAppService())
        {

        }
    }
}
