/*
 * Binds RptArrivalRateSheetDTO to BaseReportController, which supplies everything beyond
 * construction.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptArrivalRateSheetController : BaseReportController<RptArrivalRateSheetDTO>
    {
        /// <summary>
        /// Each instance constructs a fresh RptArrivalRateSheetAppService for the base class.
        /// </summary>
        public RptArrivalRateSheetController()
            : base(new RptArrivalRateSheetAppService())
        { }
    }
}
