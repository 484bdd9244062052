/*
 * Ties RptBrandSaleAnalysisGroupPayWayDTO to BaseReportController with a new
 * RptBrandSaleAnalysisGroupPayWayAppService. All other behavior is inherited.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptBrandSaleAnalysisGroupPayWayController : BaseReportController<RptBrandSaleAnalysisGroupPayWayDTO>
    {
        public RptBrandSaleAnalysisGroupPayWayController()
            : base(new RptBrandSaleAnalysisGroupPayWayAppService())
        {
        }
    }
}
