/*
 * Exposes the RptStockQueryBarcodeGroup report by passing a new
 * RptStockQueryBarcodeGroupAppService to BaseReportController, typed to
 * RptStockQueryBarcodeGroupDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 条码库存
    /// </summary>
    public class RptStockQueryBarcodeGroupController : BaseReportController<RptStockQueryBarcodeGroupDTO>
    {
        public RptStockQueryBarcodeGroupController()
            : base(new RptStockQueryBarcodeGroupAppService()) { }
    }
}
