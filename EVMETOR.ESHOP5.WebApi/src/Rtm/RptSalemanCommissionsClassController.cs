/*
 * Binds RptSalemanCommissionsClassDTO to BaseReportController, with a fresh
 * RptSalemanCommissionsClassAppService passed to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSalemanCommissionsClassController : BaseReportController<RptSalemanCommissionsClassDTO>
    {
        public RptSalemanCommissionsClassController()
            : base(new RptSalemanCommissionsClassAppService())
        {
        }
    }
}
