/*
 * Serves the grouped breakage summary report; it reuses RptBreakageQuerySumDTO rows but gets them
 * from RptBreakageQuerySumGroupAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptBreakageQuerySumGroupController : BaseReportController<RptBreakageQuerySumDTO>
    {
        public RptBreakageQuerySumGroupController() : base(new RptBreakageQuerySumGroupAppService()) { }
    }
}
