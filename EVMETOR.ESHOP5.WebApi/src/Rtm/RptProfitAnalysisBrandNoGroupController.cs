/*
 * Serves the single-store brand analysis report through the non-group report controller base,
 * using a new RptProfitAnalysisBrandNoGroupAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 品牌分析(单店)
    /// </summary>
    public class RptProfitAnalysisBrandNoGroupController : BaseReportController<RptProfitAnalysisBrandDTO>
    {
        public RptProfitAnalysisBrandNoGroupController() : base(new RptProfitAnalysisBrandNoGroupAppService()) { }
    }
}
