/*
 * Hooks the branch pre-payment detail report into BaseReportController with a new app service; no
 * members are added or overridden.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 分店=》往来查询=》预收往来 Controller
    /// </summary>
    public class RptBranchFundsQueryPrePaymentDetailController : BaseReportController<RptBranchFundsQueryPrePaymentDetailDTO>
    {
        public RptBranchFundsQueryPrePaymentDetailController() : base(new RptBranchFundsQueryPrePaymentDetailAppService())
        {
        }
    }
}
