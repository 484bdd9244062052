/*
 * Exposes the RptOverStockWS report by passing a new RptOverStockWSAppService to
 * BaseGroupReportController, typed to RptOverStockWSDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 超长期库存表（批发）
    /// </summary>
    public class RptOverStockWSController : BaseGroupReportController<RptOverStockWSDTO>
    {
        public RptOverStockWSController()
            : base(new RptOverStockWSAppService()) { }
    }
}
