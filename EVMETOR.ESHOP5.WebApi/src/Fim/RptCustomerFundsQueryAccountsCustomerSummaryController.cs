/*
 * Exposes the customer summary report by giving BaseReportController a new
 * RptCustomerFundsQueryAccountsCustomerSummaryAppService; every endpoint comes from the base
 * class.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户往来查询-客户往来汇总查询
    /// </summary>
    public class RptCustomerFundsQueryAccountsCustomerSummaryController : BaseReportController<RptCustomerFundsQueryAccountsCustomerSummaryDTO>
    {
        public RptCustomerFundsQueryAccountsCustomerSummaryController() : base(new RptCustomerFundsQueryAccountsCustomerSummaryAppService())
        {
        }
    }
}
