/*
 * Binds BasePhoneReportController, typed to RptCustomerConsumeAnalysisDTO, to a new
 * RptCustomerConsumeAnalysisAppService and adds no endpoints of its own.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptCustomerConsumeAnalysisController : BasePhoneReportController<RptCustomerConsumeAnalysisDTO>
    {
        public RptCustomerConsumeAnalysisController() : base(new RptCustomerConsumeAnalysisAppService())
        {
        }
    }
}
