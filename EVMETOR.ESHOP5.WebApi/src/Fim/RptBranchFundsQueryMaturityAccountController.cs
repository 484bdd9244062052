/*
 * Connects the branch maturity account report to BaseReportController through a new app service
 * instance; all behaviour is inherited.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 分店=》往来查询=》到期应收账款
    /// </summary>
    public class RptBranchFundsQueryMaturityAccountController : BaseReportController<RptBranchFundsQueryMaturityAccountDTO>
    {
        public RptBranchFundsQueryMaturityAccountController() : base(new RptBranchFundsQueryMaturityAccountAppService())
        {
        }
    }
}
