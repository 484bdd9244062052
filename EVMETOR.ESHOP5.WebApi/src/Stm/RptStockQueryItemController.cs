/*
 * Serves RptStockQueryItemDTO rows through the base report controller; the parameterless
 * constructor creates its own RptStockQueryItemAppService, while the second takes one from the
 * caller.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockQueryItemController : BaseReportController<RptStockQueryItemDTO>
    {
        public RptStockQueryItemController()
            : base(new RptStockQueryItemAppService())
        {
        }

        public RptStockQueryItemController(RptStockQueryItemAppService appService)
            : base(appService)
        {
        }


    }
     
}
