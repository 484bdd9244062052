/*
 * Serves the breakage top report with no overrides, passing a new RptBreakageQueryTopAppService to
 * the shared report base.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptBreakageQueryTopController : BaseReportController<RptBreakageQueryTopDTO>
    {
        public RptBreakageQueryTopController() : base(new RptBreakageQueryTopAppService()) { }
    }
}
