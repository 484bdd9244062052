/*
 * Pairs BaseReportController, not the group variant, with RptSaleAnalysisTopClassAppService. It
 * shares RptSaleAnalysisClassDTO with the big-class controllers and declares only its constructor.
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
    /// rsm.rtm_sale_analysis_top_class
    /// </summary>
    public class RptSaleAnalysisTopClassController
        :BaseReportController<RptSaleAnalysisClassDTO>
    {
        public RptSaleAnalysisTopClassController()
            :base(new RptSaleAnalysisTopClassAppService())
        {
        }
    }
}
