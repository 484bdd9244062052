/*
 * Serves the daily settlement summary report; all endpoints come from the report base, fed by a
 * new RptDailySettlementQuerySumAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptDailySettlementQuerySumController : BaseReportController<RptDailySettlementQuerySumDTO>
    {
        public RptDailySettlementQuerySumController() : base(new RptDailySettlementQuerySumAppService()) { }
    }
}
