/*
 * Exposes the RptRoutingStockQuerySS report by passing a new RptRoutingStockQuerySSAppService to
 * BaseReportController, typed to RptRoutingStockQuerySSDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 张/线路库存查询表（实销）
    /// </summary>
    public class RptRoutingStockQuerySSController : BaseReportController<RptRoutingStockQuerySSDTO>
    {
        public RptRoutingStockQuerySSController()
            : base(new RptRoutingStockQuerySSAppService()) { }
    }
}
