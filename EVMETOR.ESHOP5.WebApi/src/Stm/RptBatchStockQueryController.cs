/*
 * Serves the batch stock query report, with all endpoints inherited from the report base and
 * backed by RptBatchStockQueryAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptBatchStockQueryController : BaseReportController<RptBatchStockQueryDTO>
    {
        public RptBatchStockQueryController() : base(new RptBatchStockQueryAppService()) { }
    }
}
