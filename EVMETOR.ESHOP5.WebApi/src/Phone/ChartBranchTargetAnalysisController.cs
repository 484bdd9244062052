/*
 * Web API controller for ChartBranchTargetAnalysisDTO reports; it adds no actions and only hands
 * the base controller its service.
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
    public class ChartBranchTargetAnalysisController : BasePhoneReportController<ChartBranchTargetAnalysisDTO>
    {
        /// <summary>
        /// A new service is built for each controller instance.
        /// </summary>
        public ChartBranchTargetAnalysisController() : base(new ChartBranchTargetAnalysisAppservice())
        {

        }
    }
}
