/*
 * Phone report controller that only passes a new RptPurSheetSummaryMAppservice to its base class.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptPurSheetSummaryMController : BasePhoneReportController<RptPurSheetSummaryMDTO>
    {
        public RptPurSheetSummaryMController()
            : base(new RptPurSheetSummaryMAppservice())
        {

        }
    }
}
