/*
 * Pairs RptArrivalRateItemDTO with BaseReportController; only construction is defined in this
 * class.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptArrivalRateItemController : BaseReportController<RptArrivalRateItemDTO>
    {
        /// <summary>
        /// A new RptArrivalRateItemAppService is built for each instance and handed to the base.
        /// </summary>
        public RptArrivalRateItemController()
            : base(new RptArrivalRateItemAppService())
        { }
    }
}
