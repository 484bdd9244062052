/*
 * Pairs BaseGroupReportController with RptProfitAnalysisPosSumAppService and
 * RptProfitAnalysisPosSumDTO; nothing beyond the constructor is declared, so its actions are
 * inherited.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptProfitAnalysisPosSumController
        :BaseGroupReportController<RptProfitAnalysisPosSumDTO>
    {
        public RptProfitAnalysisPosSumController()
            :base(new RptProfitAnalysisPosSumAppService())
        {
        }
    }
}
