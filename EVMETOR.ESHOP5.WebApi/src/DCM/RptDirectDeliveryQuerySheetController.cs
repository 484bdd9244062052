/*
 * Exposes the direct delivery query by sheet through inherited report endpoints, using a new
 * RptDirectDeliveryQuerySheetAppService.
 */
using System.Net.Http;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDirectDeliveryQuerySheetController : BaseReportController<RptDirectDeliveryQuerySheetDTO>
   {
        public RptDirectDeliveryQuerySheetController()
            : base(new RptDirectDeliveryQuerySheetAppService())
        {
        }
    }
}
