using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Store branch-item replenishment-trace report; all endpoints come from the base report
    /// controller.
    /// </summary>
    public class RptReplenishTraceStoreBranchItemController : BaseReportController<RptReplenishTraceStoreBranchItemDTO>
    {
        public RptReplenishTraceStoreBranchItemController()
            : base(new RptReplenishTraceStoreBranchItemAppService())
        {
        }
    }
}
