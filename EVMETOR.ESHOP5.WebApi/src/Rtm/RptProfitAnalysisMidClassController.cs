/*
 * Pairs BaseGroupReportController, not BaseReportController, with
 * RptProfitAnalysisMidClassAppService. It uses RptProfitAnalysisClassDTO, which the no-group
 * mid-class controller shares, and inherits all of its actions.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// rsm.rtm_pop_profit_analysis_mid_class
    /// </summary>
    public class RptProfitAnalysisMidClassController
        : BaseGroupReportController<RptProfitAnalysisClassDTO>
    {
        public RptProfitAnalysisMidClassController()
            : base(new RptProfitAnalysisMidClassAppService())
        {
        }
    }
}
