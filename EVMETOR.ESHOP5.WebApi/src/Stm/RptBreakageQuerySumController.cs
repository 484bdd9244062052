/*
 * Serves the breakage summary report, leaving all request handling to the report base and
 * RptBreakageQuerySumAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptBreakageQuerySumController : BaseReportController<RptBreakageQuerySumDTO>
    {
        public RptBreakageQuerySumController() : base(new RptBreakageQuerySumAppService()) { }
    }
}
