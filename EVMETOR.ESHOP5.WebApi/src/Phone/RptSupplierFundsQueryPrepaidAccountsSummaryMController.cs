/*
 * Phone report controller whose only code hands a new
 * RptSupplierFundsQueryPrepaidAccountsSummaryMAppservice to BasePhoneReportController for its
 * report rows.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSupplierFundsQueryPrepaidAccountsSummaryMController : BasePhoneReportController<RptSupplierFundsQueryPrepaidAccountsSummaryMDTO>
    {
        public RptSupplierFundsQueryPrepaidAccountsSummaryMController()
            : base(new RptSupplierFundsQueryPrepaidAccountsSummaryMAppservice())
        {

        }
    }
}
