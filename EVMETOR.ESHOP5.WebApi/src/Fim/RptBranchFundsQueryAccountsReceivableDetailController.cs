/*
 * Exposes the branch receivable detail report through BaseReportController by giving it a new
 * RptBranchFundsQueryAccountsReceivableDetailAppService; it adds no endpoints of its own.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 分店应收账款往来查询 Controller
    /// </summary>
    public class RptBranchFundsQueryAccountsReceivableDetailController : BaseReportController<RptBranchFundsQueryAccountsReceivableDetailDTO>
    {
        public RptBranchFundsQueryAccountsReceivableDetailController() : base(new RptBranchFundsQueryAccountsReceivableDetailAppService())
        {
        }
    }
}
