/*
 * Ties RptCashierOperLogDTO to BaseReportController with a new RptCashierOperLogAppService. All
 * other behavior is inherited.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{    
    public class RptCashierOperLogController : BaseReportController<RptCashierOperLogDTO>
    {
        public RptCashierOperLogController()
            : base(new RptCashierOperLogAppService())
        {}
    }
}
