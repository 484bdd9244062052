/*
 * Serves the base report endpoints for RptSaveCardPaysumVipDTO rows through its own
 * RptSaveCardPaysumVipAppService, with nothing added.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaveCardPaysumVipController : BaseReportController<RptSaveCardPaysumVipDTO>
    {
        public RptSaveCardPaysumVipController() : base(new RptSaveCardPaysumVipAppService())
        {
        }
    }
}
