/*
 * Binds RptPurRTQueryDetailDTO to BaseGroupReportController, not BaseReportController, and
 * inherits all behavior beyond construction.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptPurRTQueryDetailController : BaseGroupReportController<RptPurRTQueryDetailDTO>
    {
        /// <summary>
        /// Each instance creates its own RptPurRTQueryDetailAppService.
        /// </summary>
        public RptPurRTQueryDetailController()
            : base(new RptPurRTQueryDetailAppService())
        { }
    }
}
