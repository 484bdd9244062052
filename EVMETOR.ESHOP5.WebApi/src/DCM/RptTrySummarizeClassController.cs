using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Trial-sale summary by class; all endpoints come from the base report controller.
    /// </summary>
    public class RptTrySummarizeClassController : BaseReportController<RptTrySummarizeClassDTO>
    {
        public RptTrySummarizeClassController()
            : base(new RptTrySummarizeClassAppService())
        {
        }
    }
}
