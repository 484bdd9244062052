/*
 * Binds RptArrivalRateBarcodeDTO to BaseReportController; everything beyond construction is
 * inherited from that base class.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptArrivalRateBarcodeController : BaseReportController<RptArrivalRateBarcodeDTO>
    {
        /// <summary>
        /// Each controller instance constructs its own RptArrivalRateBarcodeAppService.
        /// </summary>
        public RptArrivalRateBarcodeController()
            : base(new RptArrivalRateBarcodeAppService())
        { }
    }
}
