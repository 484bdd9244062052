/*
 * Binds RptJKRecordCDDetailDTO to BaseReportController and gives the base a new
 * RptJKRecordCDDetailAppService on every construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptJKRecordCDDetailController : BaseReportController<RptJKRecordCDDetailDTO>
    {
        public RptJKRecordCDDetailController()
            : base(new RptJKRecordCDDetailAppService())
        {
        }
    }
}
