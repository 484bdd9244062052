/*
 * Serves the customer funds summary report through BaseReportController, using a fresh app service
 * and adding no endpoints.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户往来查询-客户资金汇总
    /// </summary>
    public class RptCustomerFundsQuerySummaryController : BaseReportController<RptCustomerFundsQuerySummaryDTO>
    {
        public RptCustomerFundsQuerySummaryController() : base(new RptCustomerFundsQuerySummaryAppService())
        {
        }
    }
}
