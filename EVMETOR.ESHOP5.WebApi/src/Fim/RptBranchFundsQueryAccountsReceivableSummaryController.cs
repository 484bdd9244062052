/*
 * Binds the branch receivable summary DTO to a fresh app service. Every request handler is
 * inherited from BaseReportController, and none is added or overridden here.
 */
using EVMETOR.ESHOP5.Application.Fim;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 分店应收账款汇总查询 Controller
    /// </summary>
    public class RptBranchFundsQueryAccountsReceivableSummaryController : BaseReportController<RptBranchFundsQueryAccountsReceivableSummaryDTO>
    {
        public RptBranchFundsQueryAccountsReceivableSummaryController() : base(new RptBranchFundsQueryAccountsReceivableSummaryAppService())
        {
        }
    }
}
