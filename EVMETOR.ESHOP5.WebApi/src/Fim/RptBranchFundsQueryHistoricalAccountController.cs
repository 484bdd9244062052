/*
 * Wires the branch historical account report into BaseReportController by passing it a new
 * RptBranchFundsQueryHistoricalAccountAppService; nothing else is defined.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 分店=>往来查询=>历史往来 Controller
    /// </summary>
    public class RptBranchFundsQueryHistoricalAccountController : BaseReportController<RptBranchFundsQueryHistoricalAccountDTO>
    {
        public RptBranchFundsQueryHistoricalAccountController() : base(new RptBranchFundsQueryHistoricalAccountAppService())
        {
        }
    }
}
