/*
 * Pairs BaseGroupReportController with RptSaleAnalysisClassLAppService and
 * RptSaleAnalysisClassLDTO; only the constructor is declared, so its actions are inherited.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleAnalysisClassLController
        :BaseGroupReportController<RptSaleAnalysisClassLDTO>
    {
        public RptSaleAnalysisClassLController()
            :base(new RptSaleAnalysisClassLAppService())
        {
        }
    }
}
