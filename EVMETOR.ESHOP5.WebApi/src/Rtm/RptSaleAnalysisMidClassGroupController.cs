/*
 * Serves the middle category sales analysis grouped by brand, through the grouped report
 * controller base with a new RptSaleAnalysisMidClassGroupAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 中类销售分析（按品牌分组）
    /// </summary>
    public class RptSaleAnalysisMidClassGroupController : BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        public RptSaleAnalysisMidClassGroupController() : base(new RptSaleAnalysisMidClassGroupAppService()) { }
    }
}
