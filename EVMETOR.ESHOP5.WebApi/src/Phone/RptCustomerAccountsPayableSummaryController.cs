/*
 * Binds BasePhoneReportController, typed to RptCustomerAccountsPayableSummaryDTO, to a new
 * RptCustomerAccountsPayableSummaryAppservice and adds no endpoints of its own.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptCustomerAccountsPayableSummaryController : BasePhoneReportController<RptCustomerAccountsPayableSummaryDTO>
    {
        public RptCustomerAccountsPayableSummaryController() : base(new RptCustomerAccountsPayableSummaryAppservice())
        {
        }
    }
}
