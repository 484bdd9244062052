/*
 * Exposes the delivery profit report grouped by item through inherited BaseReportController
 * endpoints, using a new RptDeliveryProfitItemAppService.
 */
using System.Net.Http;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDeliveryProfitItemController : BaseReportController<RptDeliveryProfitItemDTO>
   {
        public RptDeliveryProfitItemController()
            : base(new RptDeliveryProfitItemAppService())
        {
        }
    }
}
