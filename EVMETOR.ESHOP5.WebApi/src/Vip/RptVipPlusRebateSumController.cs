/*
 * Exposes the RptVipPlusRebateSum report with BaseReportController's inherited actions unchanged,
 * backed by a new matching app service.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusRebateSumController : BaseReportController<RptVipPlusRebateSumDTO>
    {
        public RptVipPlusRebateSumController()
            : base(new RptVipPlusRebateSumAppService())
        {

        }
    }
}
