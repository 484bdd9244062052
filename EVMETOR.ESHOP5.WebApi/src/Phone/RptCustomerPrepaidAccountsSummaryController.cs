/*
 * Binds BasePhoneReportController, typed to RptCustomerPrepaidAccountsSummaryDTO, to a new
 * RptCustomerPrepaidAccountsSummaryAppservice and adds no endpoints of its own.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptCustomerPrepaidAccountsSummaryController : BasePhoneReportController<RptCustomerPrepaidAccountsSummaryDTO>
    {
        public RptCustomerPrepaidAccountsSummaryController() : base(new RptCustomerPrepaidAccountsSummaryAppservice())
        {
        }

    }
}
