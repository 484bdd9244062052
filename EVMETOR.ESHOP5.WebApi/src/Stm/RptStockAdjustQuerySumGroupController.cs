/*
 * Serves the grouped stock adjustment summary report on BaseGroupReportController instead of the
 * plain report base, returning RptStockAdjustQuerySumDTO rows from a new group app service.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockAdjustQuerySumGroupController : BaseGroupReportController<RptStockAdjustQuerySumDTO>
    {
        public RptStockAdjustQuerySumGroupController() : base(new RptStockAdjustQuerySumGroupAppService())
        {
        }
    }
}
