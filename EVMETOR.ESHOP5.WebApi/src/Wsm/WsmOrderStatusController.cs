/*
 * Binds the shared report controller base to WsmOrderStatusAppService, with WsmOrderStatusDTO as
 * the row type.
 */
using EVMETOR.ESHOP5.Application.Wsm;

namespace EVMETOR.ESHOP5.WebApi.Wsm
{
    public class WsmOrderStatusController : BaseReportController<WsmOrderStatusDTO>
    {
        public WsmOrderStatusController()
            : base(new WsmOrderStatusAppService())
        {
        }
    }
}
