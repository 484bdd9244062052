/*
 * Exposes the direct delivery detail query report through inherited BaseReportController
 * endpoints, supplying a new RptDirectDeliveryDetailQueryAppService as its data source.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDirectDeliveryDetailQueryController : BaseReportController<RptDirectDeliveryDetailQueryDTO>
   {
        public RptDirectDeliveryDetailQueryController()
            : base(new RptDirectDeliveryDetailQueryAppService())
        {
        }
    }
}
