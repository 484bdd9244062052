/*
 * Binds BaseReportController to RptPurchaseItemQueryClassDTO, while the service it creates is
 * RptPurchaseItemQueryTopClassAppService.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptPurchaseItemQueryTopClassController : BaseReportController<RptPurchaseItemQueryClassDTO>
    {
        /// <summary>
        /// Each instance gets a new RptPurchaseItemQueryTopClassAppService.
        /// </summary>
        public RptPurchaseItemQueryTopClassController()
            : base(new RptPurchaseItemQueryTopClassAppService())
        { }
    }
}
