/*
 * Exposes the RptStockCareDTO report through the base report controller, backed by a new
 * RptStockCareAppService instance.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockCareController : BaseReportController<RptStockCareDTO>
    {
        public RptStockCareController()
            : base(new RptStockCareAppService())
        {
        }
    }
}
