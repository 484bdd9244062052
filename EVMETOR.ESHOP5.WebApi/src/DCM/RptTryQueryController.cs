using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Trial-sale query report; all endpoints come from the base report controller.
    /// </summary>
    public class RptTryQueryController : BaseReportController<RptTryQueryDTO>
    {
        public RptTryQueryController()
            : base(new RptTryQueryAppService())
        {
        }
    }
}
