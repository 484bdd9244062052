/*
 * Exposes the RptVipPlusRebateDetail report with BaseReportController's inherited actions
 * unchanged, backed by a new matching app service.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusRebateDetailController : BaseReportController<RptVipPlusRebateDetailDTO>
    {
        public RptVipPlusRebateDetailController()
            : base(new RptVipPlusRebateDetailAppService())
        {

        }
    }
}
