/*
 * Exposes the RptSaveCardPaysumBranchDTO report using only inherited BaseReportController
 * behaviour and a new RptSaveCardPaysumBranchAppService.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaveCardPaysumBranchController : BaseReportController<RptSaveCardPaysumBranchDTO>
    {
        public RptSaveCardPaysumBranchController()
            : base(new RptSaveCardPaysumBranchAppService())
        { }
    }
}
