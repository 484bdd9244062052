/*
 * Serves the cost price change query report; the report base handles each request with the
 * RptCostPriceChangeQueryAppService created here.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptCostPriceChangeQueryController : BaseReportController<RptCostPriceChangeQueryDTO>
    {
        public RptCostPriceChangeQueryController() : base(new RptCostPriceChangeQueryAppService()) { }
    }
}
