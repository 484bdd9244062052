/*
 * Binds RptArrivalRateBrandDTO to BaseReportController; the class adds no members beyond its
 * constructor.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptArrivalRateBrandController : BaseReportController<RptArrivalRateBrandDTO>
    {
        /// <summary>
        /// Each instance gets a new RptArrivalRateBrandAppService, which is passed straight to the
        /// base.
        /// </summary>
        public RptArrivalRateBrandController()
            : base(new RptArrivalRateBrandAppService())
        { }
    }
}
