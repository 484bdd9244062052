/*
 * Serves the major category profit analysis report through the grouped report controller base,
 * using a new RptProfitAnalysisTotalClassAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 大类盈利分析
    /// </summary>
    public class RptProfitAnalysisTotalClassController : BaseGroupReportController<RptProfitAnalysisTotalClassDTO>
    {
        public RptProfitAnalysisTotalClassController() : base(new RptProfitAnalysisTotalClassAppService()) {
        }
    }
}
