/*
 * Binds BasePhoneReportController, typed to RptDYSheetStatusDTO, to a new
 * RptDYSheetStatusAppservice and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptDYSheetStatusController : BasePhoneReportController<RptDYSheetStatusDTO>
    {
        public RptDYSheetStatusController() : base(new RptDYSheetStatusAppservice())
        {
        }
    }
}
