/*
 * Exposes the direct delivery query grouped by class through inherited report endpoints, using a
 * new RptDirectDeliveryQueryClassAppService.
 */
using System.Net.Http;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDirectDeliveryQueryClassController : BaseReportController<RptDirectDeliveryQueryClassDTO>
    {
        public RptDirectDeliveryQueryClassController() : base(new RptDirectDeliveryQueryClassAppService())
        {
        }
    }
}
