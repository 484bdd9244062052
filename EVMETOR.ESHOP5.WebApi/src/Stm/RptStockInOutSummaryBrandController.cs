/*
 * Exposes the RptStockInOutSummaryBrand report by passing a new
 * RptStockInOutSummaryBrandAppService to BaseReportController, typed to
 * RptStockInOutSummaryBrandDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 进销存汇总表（品牌）
    /// </summary>
    public class RptStockInOutSummaryBrandController : BaseReportController<RptStockInOutSummaryBrandDTO>
    {
        public RptStockInOutSummaryBrandController()
            : base(new RptStockInOutSummaryBrandAppService()) { }
    }
}
