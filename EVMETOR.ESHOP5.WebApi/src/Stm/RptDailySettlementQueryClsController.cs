/*
 * Serves the daily settlement report broken down by the Cls grouping, fully driven by the report
 * base and RptDailySettlementQueryClsAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptDailySettlementQueryClsController : BaseReportController<RptDailySettlementQueryClsDTO>
    {
        public RptDailySettlementQueryClsController() : base(new RptDailySettlementQueryClsAppService())
        {
        }
    }
}
