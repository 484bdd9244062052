/*
 * Phone report controller whose only code hands a new
 * RptSupplierFundsQueryAccountsPayableSummaryMAppservice to BasePhoneReportController for its
 * report rows.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSupplierFundsQueryAccountsPayableSummaryMController : BasePhoneReportController<RptSupplierFundsQueryAccountsPayableSummaryMDTO>
    {
        public RptSupplierFundsQueryAccountsPayableSummaryMController()
            : base(new RptSupplierFundsQueryAccountsPayableSummaryMAppservice())
        {

        }
    }
}
