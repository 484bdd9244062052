/*
 * Exposes the direct delivery query grouped by warehouse through the inherited
 * BaseReportController endpoints, using a new RptDirectDeliveryQueryWarehouseAppService.
 */
using System.Net.Http;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDirectDeliveryQueryWarehouseController : BaseReportController<RptDirectDeliveryQueryWarehouseDTO>
   {
        public RptDirectDeliveryQueryWarehouseController()
            : base(new RptDirectDeliveryQueryWarehouseAppService())
        {
        }
    }
}
