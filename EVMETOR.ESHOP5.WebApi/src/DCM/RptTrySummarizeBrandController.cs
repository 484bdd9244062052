using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Trial-sale summary by brand; all endpoints come from the base report controller.
    /// </summary>
    public class RptTrySummarizeBrandController : BaseReportController<RptTrySummarizeBrandDTO>
    {
        public RptTrySummarizeBrandController()
            : base(new RptTrySummarizeBrandAppService())
        {
        }
    }
}
