/*
 * Serves the middle category sales analysis report through the grouped report controller base,
 * using a new RptSaleAnalysisMidClassAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 中类销售分析
    /// </summary>
    public class RptSaleAnalysisMidClassController : BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        public RptSaleAnalysisMidClassController() : base(new RptSaleAnalysisMidClassAppService()) { }
    }
}
