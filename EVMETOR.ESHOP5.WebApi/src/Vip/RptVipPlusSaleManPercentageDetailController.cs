/*
 * Exposes the RptVipPlusSaleManPercentageDetail report with BaseReportController's inherited
 * actions unchanged, backed by a new matching app service.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusSaleManPercentageDetailController : BaseReportController<RptVipPlusSaleManPercentageDetailDTO>
    {
        public RptVipPlusSaleManPercentageDetailController() : base(new RptVipPlusSaleManPercentageDetailAppService())
        {
        }
    }
}
