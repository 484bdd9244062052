/*
 * Binds RptJKRecordCDSumDTO to BaseReportController and gives the base a new
 * RptJKRecordCDSumAppService on every construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptJKRecordCDSumController : BaseReportController<RptJKRecordCDSumDTO>
    {
        public RptJKRecordCDSumController()
            : base(new RptJKRecordCDSumAppService())
        {
        }
    }
}
