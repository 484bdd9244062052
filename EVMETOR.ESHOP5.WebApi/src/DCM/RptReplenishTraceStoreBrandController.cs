using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Store brand replenishment-trace report; all endpoints come from the base report controller.
    /// </summary>
    public class RptReplenishTraceStoreBrandController : BaseReportController<RptReplenishTraceStoreBrandDTO>
    {
        public RptReplenishTraceStoreBrandController()
            : base(new RptReplenishTraceStoreBrandAppService())
        {
        }
    }
}
