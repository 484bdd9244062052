/*
 * Exposes the customer maturity amount report by handing BaseReportController a new app service;
 * all behaviour comes from the base.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户往来查询-到期金额查询
    /// </summary>
    public class RptCustomerFundsQueryMaturityAccountController : BaseReportController<RptCustomerFundsQueryMaturityAccountDTO>
    {
        public RptCustomerFundsQueryMaturityAccountController() : base(new RptCustomerFundsQueryMaturityAccountAppService())
        {
        }
    }
}
