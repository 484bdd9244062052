/*
 * Serves the RptStockQueryBarcodeDTO report through the base report controller, backed by a new
 * RptStockQueryBarcodeAppService.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockQueryBarcodeController : BaseReportController<RptStockQueryBarcodeDTO>
    {
        public RptStockQueryBarcodeController()
            : base(new RptStockQueryBarcodeAppService())
        {
        }
    }
}
