/*
 * Serves the branch collection detail report. The constructor hands BaseReportController a new app
 * service, and the base class supplies all request handling.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 分店回款往来查询 Controller
    /// </summary>
    public class RptBranchFundsQueryAlreadyCollectionDetailController : BaseReportController<RptBranchFundsQueryAlreadyCollectionDetailDTO>
    {
        public RptBranchFundsQueryAlreadyCollectionDetailController() : base(new RptBranchFundsQueryAlreadyCollectionDetailAppService())
        {
        }
    }
}
