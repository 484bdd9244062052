/*
 * Exposes the RptStockQueryPriceFeature report by passing a new
 * RptStockQueryPriceFeatureAppService to BaseReportController, typed to
 * RptStockQueryPriceFeatureDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 库存特价明细表
    /// </summary>
    public class RptStockQueryPriceFeatureController : BaseReportController<RptStockQueryPriceFeatureDTO>
    {
        public RptStockQueryPriceFeatureController()
            : base(new RptStockQueryPriceFeatureAppService()) { }
    }
}
