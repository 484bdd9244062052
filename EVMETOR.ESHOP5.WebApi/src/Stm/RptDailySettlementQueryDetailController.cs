/*
 * Serves the daily settlement detail report, with no custom logic beyond giving a new
 * RptDailySettlementQueryDetailAppService to the report base.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptDailySettlementQueryDetailController : BaseReportController<RptDailySettlementQueryDetailDTO>
    {
        public RptDailySettlementQueryDetailController() : base(new RptDailySettlementQueryDetailAppService()) { }

    }
}
