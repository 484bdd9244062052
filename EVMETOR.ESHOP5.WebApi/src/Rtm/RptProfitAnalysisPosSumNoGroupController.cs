/*
 * Pairs BaseReportController with RptProfitAnalysisPosSumNoGroupAppService. It shares
 * RptProfitAnalysisPosSumDTO with the BaseGroupReportController-based
 * RptProfitAnalysisPosSumController and inherits all of its actions.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptProfitAnalysisPosSumNoGroupController
        :BaseReportController<RptProfitAnalysisPosSumDTO>
    {
        public RptProfitAnalysisPosSumNoGroupController()
            :base(new RptProfitAnalysisPosSumNoGroupAppService())
        {
        }
    }
}
