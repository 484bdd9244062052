using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Warehouse direct-delivery item query report. Its row DTO's name differs from the
    /// controller's name, and all endpoints come from the base report controller.
    /// </summary>
    public class RptWhDirectDeliveryQueryItemController : BaseReportController<RptDirectDeliveryQueryItemBranchDTO>
    {
        public RptWhDirectDeliveryQueryItemController() : base(new RptWhDirectDeliveryQueryItemAppService())
        {
        }
    }
}
