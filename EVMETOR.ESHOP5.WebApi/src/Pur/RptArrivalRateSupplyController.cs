/*
 * Pairs RptArrivalRateSupplyDTO with BaseReportController and declares nothing beyond its
 * constructor.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptArrivalRateSupplyController : BaseReportController<RptArrivalRateSupplyDTO>
    {
        /// <summary>
        /// The base receives a new RptArrivalRateSupplyAppService created for every controller
        /// instance.
        /// </summary>
        public RptArrivalRateSupplyController()
            : base(new RptArrivalRateSupplyAppService())
        { }
    }
}
