/*
 * Binds RptProfitAnalysisBranchDTO to the plain BaseReportController, passing a new
 * RptProfitAnalysisBranchAppService to the base on construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptProfitAnalysisBranchController : BaseReportController<RptProfitAnalysisBranchDTO>
    {
        public RptProfitAnalysisBranchController()
            : base(new RptProfitAnalysisBranchAppService())
        {
        }
    }
}
