/*
 * Serves the small category sales analysis (detail summary) report through the grouped report
 * controller base, with a service either created here or supplied by the caller.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 小类销售分析（明细汇总）
    /// </summary>
    public class RptSaleAnalysisClassNoGroupController : BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        public RptSaleAnalysisClassNoGroupController() : base(new RptSaleAnalysisClassNoGroupAppService()) { }

        /// <summary>
        /// Lets a caller supply an existing service instance instead of creating a new one.
        /// </summary>
        public RptSaleAnalysisClassNoGroupController(RptSaleAnalysisClassNoGroupAppService appService) : base(appService) { }
    }
}
