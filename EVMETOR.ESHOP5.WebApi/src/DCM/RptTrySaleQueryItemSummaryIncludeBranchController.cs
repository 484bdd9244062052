using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Trial-sale item summary report that includes branch; all endpoints come from the base report
    /// controller.
    /// </summary>
    public class RptTrySaleQueryItemSummaryIncludeBranchController : BaseReportController<RptTrySaleQueryItemSummaryIncludeBranchDTO>
    {
        public RptTrySaleQueryItemSummaryIncludeBranchController()
            : base(new RptTrySaleQueryItemSummaryIncludeBranchAppService())
        {
        }
    }
}
