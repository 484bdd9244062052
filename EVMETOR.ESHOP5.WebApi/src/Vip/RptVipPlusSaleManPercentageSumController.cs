/*
 * Exposes the RptVipPlusSaleManPercentageSum report with BaseReportController's inherited actions
 * unchanged, backed by a new matching app service.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusSaleManPercentageSumController : BaseReportController<RptVipPlusSaleManPercentageSumDTO>
    {
        public RptVipPlusSaleManPercentageSumController() : base(new RptVipPlusSaleManPercentageSumAppService())
        {
        }
    }
}
