using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Store branch replenishment-trace report; all endpoints come from the base report controller.
    /// </summary>
    public class RptReplenishTraceStoreBranchController : BaseReportController<RptReplenishTraceStoreBranchDTO>
    {
        public RptReplenishTraceStoreBranchController()
            : base(new RptReplenishTraceStoreBranchAppService())
        {
        }
    }
}
