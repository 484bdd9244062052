/*
 * Phone report controller whose only code passes a new
 * RptWholesaleItemClsQuerySheetSummaryMAppservice to its base class.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptWholesaleItemClsQuerySheetSummaryMController : BasePhoneReportController<RptWholesaleItemClsQuerySheetSummaryMDTO>
    {
        public RptWholesaleItemClsQuerySheetSummaryMController()
            : base(new RptWholesaleItemClsQuerySheetSummaryMAppservice())
        {

        }
    }
}
