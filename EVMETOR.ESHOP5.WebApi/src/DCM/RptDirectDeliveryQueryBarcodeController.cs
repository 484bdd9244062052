/*
 * Exposes the direct delivery query by barcode through the inherited BaseReportController
 * endpoints, supplying a new RptDirectDeliveryQueryBarcodeAppService as its data source.
 */
using System.Net.Http;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDirectDeliveryQueryBarcodeController : BaseReportController<RptDirectDeliveryQueryBarcodeDTO>
   {
        public RptDirectDeliveryQueryBarcodeController()
            : base(new RptDirectDeliveryQueryBarcodeAppService())
        {
        }
    }
}
