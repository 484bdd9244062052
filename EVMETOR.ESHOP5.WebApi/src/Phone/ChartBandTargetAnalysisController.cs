/*
 * Web API controller that serves ChartBandTargetAnalysisDTO report rows, inheriting all its
 * actions from BasePhoneReportController.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class ChartBandTargetAnalysisController : BasePhoneReportController<ChartBandTargetAnalysisDTO>
    {
        /// <summary>
        /// Every controller instance gets its own new app service.
        /// </summary>
        public ChartBandTargetAnalysisController():base(new ChartBandTargetAnalysisAppService())
        {

        }

    }
}
