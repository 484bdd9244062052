/*
 * Serves the RptStockQuerySupplyDTO report through the base report controller, backed by a new
 * RptStockQuerySupplyAppService.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockQuerySupplyController: BaseReportController<RptStockQuerySupplyDTO>
    {
        public RptStockQuerySupplyController()
            : base(new RptStockQuerySupplyAppService())
        {
        }
    }
}
