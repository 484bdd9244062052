/*
 * Web API controller for ChartSaleManPlanAnalysisDTO reports; all behavior comes from the base
 * controller plus the service given here.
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
    public class ChartSaleManPlanAnalysisController : BasePhoneReportController<ChartSaleManPlanAnalysisDTO>
    {
        /// <summary>
        /// A new service is built for each controller instance.
        /// </summary>
        public ChartSaleManPlanAnalysisController() : base(new ChartSaleManPlanAnalysisAppService())
        {

        }
    }
}
