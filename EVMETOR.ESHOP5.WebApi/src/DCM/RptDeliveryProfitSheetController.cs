/*
 * Exposes the delivery profit sheet report through the inherited BaseReportController endpoints,
 * using a new RptDeliveryProfitSheetAppService.
 */
using System.Net.Http;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDeliveryProfitSheetController : BaseReportController<RptDeliveryProfitSheetDTO>
   {
        public RptDeliveryProfitSheetController()
            : base(new RptDeliveryProfitSheetAppService())
        {
        }
    }
}
