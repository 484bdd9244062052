/*
 * Exposes the RptStockQueryAge report by passing a new RptStockQueryAgeAppService to
 * BaseReportController, typed to RptStockQueryAgeDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 库存时间表
    /// </summary>
    public class RptStockQueryAgeController : BaseReportController<RptStockQueryAgeDTO>
    {
        public RptStockQueryAgeController()
            : base(new RptStockQueryAgeAppService()) { }
    }
}
