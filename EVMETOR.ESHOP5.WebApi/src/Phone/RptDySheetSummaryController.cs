/*
 * Binds BasePhoneReportController, typed to RptDySheetSummaryDTO, to a new
 * RptDYSheetSummaryAppservice and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptDYSheetSummaryController : BasePhoneReportController<RptDySheetSummaryDTO>
    {
        public RptDYSheetSummaryController() : base(new RptDYSheetSummaryAppservice())
        {
        }
    }
}
