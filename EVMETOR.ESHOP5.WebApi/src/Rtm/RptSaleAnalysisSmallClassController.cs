/*
 * Serves the small category sales analysis report through the grouped report controller base,
 * using a new RptSaleAnalysisSmallClassAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 小类销售分析
    /// </summary>
    public class RptSaleAnalysisSmallClassController : BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        public RptSaleAnalysisSmallClassController() : base(new RptSaleAnalysisSmallClassAppService()) { }
    }
}
