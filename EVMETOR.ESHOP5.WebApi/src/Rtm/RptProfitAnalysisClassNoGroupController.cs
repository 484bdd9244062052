/*
 * Serves the small category analysis (detail summary) report through the non-group report
 * controller base, using a new RptProfitAnalysisClassNoGroupAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 小类分析（明细汇总）
    /// </summary>
    public class RptProfitAnalysisClassNoGroupController : BaseReportController<RptProfitAnalysisClassDTO>
    {
        public RptProfitAnalysisClassNoGroupController() : base(new RptProfitAnalysisClassNoGroupAppService()) { }
    }
}
