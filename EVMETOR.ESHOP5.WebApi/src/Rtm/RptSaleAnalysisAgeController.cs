/*
 * Pairs BaseReportController with RptSaleAnalysisAgeAppService and RptSaleAnalysisAgeDTO; the
 * class declares only its constructor, so request handling, validation and responses all come from
 * the base class.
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
    /// rsm.rtm_sale_analysis_age
    /// </summary>
    public class RptSaleAnalysisAgeController
        :BaseReportController<RptSaleAnalysisAgeDTO>
    {
        public RptSaleAnalysisAgeController()
            :base(new RptSaleAnalysisAgeAppService())
        {
        }
    }
}
