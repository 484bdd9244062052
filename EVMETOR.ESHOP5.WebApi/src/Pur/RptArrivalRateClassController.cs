/*
 * Pairs RptArrivalRateClassDTO with BaseReportController, so all of its behavior comes from the
 * base class.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptArrivalRateClassController : BaseReportController<RptArrivalRateClassDTO>
    {
        /// <summary>
        /// The base receives a newly created RptArrivalRateClassAppService for every controller
        /// instance.
        /// </summary>
        public RptArrivalRateClassController()
            : base(new RptArrivalRateClassAppService())
        { }
    }
}
