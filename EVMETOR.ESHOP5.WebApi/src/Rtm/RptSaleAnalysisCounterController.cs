/*
 * Pairs BaseGroupReportController with RptSaleAnalysisCounterAppService and
 * RptSaleAnalysisCounterDTO; the class declares only its constructor, so all handling of requests
 * is inherited from the base.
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
    /// rsm.rtm_sale_analysis_counter
    /// </summary>
    public class RptSaleAnalysisCounterController
        :BaseGroupReportController<RptSaleAnalysisCounterDTO>
    {
        public RptSaleAnalysisCounterController()
            :base(new RptSaleAnalysisCounterAppService())
        {
        }
    }
}
