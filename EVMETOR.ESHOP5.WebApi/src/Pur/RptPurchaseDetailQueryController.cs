/*
 * Binds RptPurchaseDetailQueryDTO to BaseReportController and offers two ways to construct it:
 * with a service it builds itself, or with one supplied by the caller.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptPurchaseDetailQueryController : BaseReportController<RptPurchaseDetailQueryDTO>
    {
        /// <summary>
        /// Without arguments, the controller builds its own RptPurchaseDetailQueryAppService.
        /// </summary>
        public RptPurchaseDetailQueryController()
            : base(new RptPurchaseDetailQueryAppService())
        { }

        /// <summary>
        /// The caller's service goes to the base unchanged; no null check is done here.
        /// </summary>
        public RptPurchaseDetailQueryController(RptPurchaseDetailQueryAppService appService)
            : base(appService)
        { }
    }
}
