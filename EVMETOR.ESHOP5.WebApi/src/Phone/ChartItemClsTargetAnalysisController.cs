/*
 * Web API controller for ChartItemClsTargetAnalysisDTO reports, inheriting every action from
 * BasePhoneReportController unchanged.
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
    public class ChartItemClsTargetAnalysisController : BasePhoneReportController<ChartItemClsTargetAnalysisDTO>
    {
        /// <summary>
        /// The only customization is this service passed to the base constructor.
        /// </summary>
        public ChartItemClsTargetAnalysisController() : base(new ChartItemClsTargetAnalysisAppService())
        {

        }
    }
}
