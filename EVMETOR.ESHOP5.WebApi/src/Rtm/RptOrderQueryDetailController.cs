/*
 * Binds RptOrderQueryDetailDTO to BaseReportController by passing a new
 * RptOrderQueryDetailAppService into the base constructor at construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptOrderQueryDetailController : BaseReportController<RptOrderQueryDetailDTO>
    {
        public RptOrderQueryDetailController()
            : base(new RptOrderQueryDetailAppService())
        {
        }
    }
}
