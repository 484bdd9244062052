/*
 * Pairs BaseReportController with RptProfitAnalysisMidClassNoGroupAppService. It shares
 * RptProfitAnalysisClassDTO with RptProfitAnalysisMidClassController, which uses
 * BaseGroupReportController instead, and adds nothing beyond its constructor.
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
    /// rsm.rtm_pop_profit_analysis_mid_class_nogroup
    /// </summary>
    public class RptProfitAnalysisMidClassNoGroupController
        : BaseReportController<RptProfitAnalysisClassDTO>
    {
        public RptProfitAnalysisMidClassNoGroupController()
            :base(new RptProfitAnalysisMidClassNoGroupAppService())
        {
        }
    }
}
