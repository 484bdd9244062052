/*
 * Phone report controller whose only code passes a new RptSalesAmountOfToDayQueryAppservice to its
 * base class.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSalesAmountOfToDayQueryController : BasePhoneReportController<RptSalesAmountOfToDayQueryDTO>
    {
        public RptSalesAmountOfToDayQueryController()
            : base(new RptSalesAmountOfToDayQueryAppservice())
        {

        }
    }
}
