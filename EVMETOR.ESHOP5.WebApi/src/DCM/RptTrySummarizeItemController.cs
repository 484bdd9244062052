using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Trial-sale summary by item; all endpoints come from the base report controller.
    /// </summary>
    public class RptTrySummarizeItemController : BaseReportController<RptTrySummarizeItemDTO>
    {
        public RptTrySummarizeItemController()
            : base(new RptTrySummarizeItemAppService())
        {
        }
    }
}
