using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Uses the group report base, which adds subtotals, and shares its row DTO with the
    /// branch-item report.
    /// </summary>
    public class RptReplenishTraceStoreItemWithSubSumController : BaseGroupReportController<RptReplenishTraceStoreBranchItemDTO>
    {
        public RptReplenishTraceStoreItemWithSubSumController()
            : base(new RptReplenishTraceStoreItemWithSubSumAppService())
        {
        }
    }
}
