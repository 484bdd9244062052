/*
 * Exposes the RptStockInOutSummaryBarcode report by passing a new
 * RptStockInOutSummaryBarcodeAppService to BaseReportController, typed to
 * RptStockInOutSummaryBarcodeDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 进销存汇总表（明细）
    /// </summary>
    public class RptStockInOutSummaryBarcodeController : BaseReportController<RptStockInOutSummaryBarcodeDTO>
    {
        public RptStockInOutSummaryBarcodeController()
            : base(new RptStockInOutSummaryBarcodeAppService()) { }
    }
}
