/*
 * Binds BasePhoneReportController, typed to RptDcmSheetSummaryMDTO, to a new
 * RptDcmSheetSummaryMAppservice and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptDcmSheetSummaryMController : BasePhoneReportController<RptDcmSheetSummaryMDTO>
    {
        public RptDcmSheetSummaryMController() : base(new RptDcmSheetSummaryMAppservice())
        {
        }
    }
}
