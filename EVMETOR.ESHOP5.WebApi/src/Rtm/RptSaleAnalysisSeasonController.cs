/*
 * Pairs BaseReportController with RptSaleAnalysisSeasonAppService and RptSaleAnalysisSeasonDTO;
 * only the constructor is declared, so every action comes from the base.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleAnalysisSeasonController
        :BaseReportController<RptSaleAnalysisSeasonDTO>
    {
        public RptSaleAnalysisSeasonController()
            :base(new RptSaleAnalysisSeasonAppService())
        {
        }
    }
}
