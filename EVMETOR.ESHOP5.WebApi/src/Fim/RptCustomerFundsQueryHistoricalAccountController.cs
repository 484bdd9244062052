/*
 * Wires the customer historical account report into BaseReportController with a new app service;
 * no members are added or overridden.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户往来查询-历史往来查询
    /// </summary>
    public class RptCustomerFundsQueryHistoricalAccountController : BaseReportController<RptCustomerFundsQueryHistoricalAccountDTO>
    {
        public RptCustomerFundsQueryHistoricalAccountController() : base(new RptCustomerFundsQueryHistoricalAccountAppService())
        {
        }
    }
}
