/*
 * Serves the store analysis report through the non-group report controller base, using a new
 * RptProfitAnalysisBranchNoGroupAppService on RptProfitAnalysisBranchDTO.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 门店分析
    /// </summary>
    public class RptProfitAnalysisBranchNoGroupController : BaseReportController<RptProfitAnalysisBranchDTO>
    {
        public RptProfitAnalysisBranchNoGroupController() : base(new RptProfitAnalysisBranchNoGroupAppService()) { }
    }
}
