/*
 * Binds RptJKRecordJKDetailDTO to BaseReportController and gives the base a new
 * RptJKRecordJKDetailAppService on every construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptJKRecordJKDetailController : BaseReportController<RptJKRecordJKDetailDTO>
    {
        public RptJKRecordJKDetailController()
            : base(new RptJKRecordJKDetailAppService())
        {
        }
    }
}
