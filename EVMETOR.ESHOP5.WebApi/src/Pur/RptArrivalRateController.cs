/*
 * Binds RptArrivalRateDTO to BaseReportController, with no actions or state declared here.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptArrivalRateController : BaseReportController<RptArrivalRateDTO>
    {
        /// <summary>
        /// Every controller instance creates its own RptArrivalRateAppService and hands it to the
        /// base.
        /// </summary>
        public RptArrivalRateController()
            : base(new RptArrivalRateAppService())
        { }
    }
}
