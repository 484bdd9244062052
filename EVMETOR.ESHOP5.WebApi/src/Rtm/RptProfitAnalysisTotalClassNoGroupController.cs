/*
 * Serves the major category profit analysis report through the non-group report controller base,
 * using a new RptProfitAnalysisTotalClassNoGroupAppService on the same DTO.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 大类盈利分析
    /// </summary>
    public class RptProfitAnalysisTotalClassNoGroupController : BaseReportController<RptProfitAnalysisTotalClassDTO>
    {
        public RptProfitAnalysisTotalClassNoGroupController() :
            base(new RptProfitAnalysisTotalClassNoGroupAppService()) {
        }
    }
}
