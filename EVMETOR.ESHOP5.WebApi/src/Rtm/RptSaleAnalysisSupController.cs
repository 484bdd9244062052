/*
 * Pairs BaseReportController with RptSaleAnalysisSupAppService and RptSaleAnalysisSupDTO; only the
 * constructor is declared, so request handling, checks and response shapes all come from the base
 * class.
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
    /// rsm.rtm_sale_analysis_sup
    /// </summary>
    public class RptSaleAnalysisSupController
        : BaseReportController<RptSaleAnalysisSupDTO>
    {
        public RptSaleAnalysisSupController()
            :base(new RptSaleAnalysisSupAppService())
        {
        }
    }
}
