/*
 * Pairs BaseReportController with RptSaleAnalysisPriceFeatureAppService and
 * RptSaleAnalysisPriceFeatureDTO; nothing beyond the constructor is declared, so every action is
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
    public class RptSaleAnalysisPriceFeatureController
        :BaseReportController<RptSaleAnalysisPriceFeatureDTO>
    {
        public RptSaleAnalysisPriceFeatureController()
            :base(new RptSaleAnalysisPriceFeatureAppService())
        {
        }
    }
}
