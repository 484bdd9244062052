/*
 * Exposes the RptRoutingStockQueryPO report by passing a new RptRoutingStockQueryPOAppService to
 * BaseReportController, typed to RptRoutingStockQueryPODTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 张/线路库存查询表（订货）
    /// </summary>
    public class RptRoutingStockQueryPOController : BaseReportController<RptRoutingStockQueryPODTO>
    {
        public RptRoutingStockQueryPOController()
            : base(new RptRoutingStockQueryPOAppService()) { }
    }
}
