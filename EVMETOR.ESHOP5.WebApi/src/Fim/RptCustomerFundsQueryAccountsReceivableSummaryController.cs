/*
 * Serves the customer receivable summary report. It passes a fresh app service to
 * BaseReportController and defines no handlers of its own.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户往来查询-应收账款往来查询
    /// </summary>
    public class RptCustomerFundsQueryAccountsReceivableSummaryController : BaseReportController<RptCustomerFundsQueryAccountsReceivableSummaryDTO>
    {
        public RptCustomerFundsQueryAccountsReceivableSummaryController() : base(new RptCustomerFundsQueryAccountsReceivableSummaryAppService())
        {
        }
    }
}
