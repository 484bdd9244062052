/*
 * Binds BasePhoneReportController, typed to RptCashierBillPaysAnalysisDTO, to a new
 * RptCashierBillPaysAnalysisAppService and adds no endpoints of its own.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptCashierBillPaysAnalysisController : BasePhoneReportController<RptCashierBillPaysAnalysisDTO>
    {
        public RptCashierBillPaysAnalysisController() : base(new RptCashierBillPaysAnalysisAppService())
        {
        }
    }
}
