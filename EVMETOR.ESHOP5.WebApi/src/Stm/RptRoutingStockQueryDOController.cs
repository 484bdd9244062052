/*
 * Exposes the RptRoutingStockQueryDO report by passing a new RptRoutingStockQueryDOAppService to
 * BaseReportController, typed to RptRoutingStockQueryDODTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 张/线路库存查询表（收发货）
    /// </summary>
    public class RptRoutingStockQueryDOController : BaseReportController<RptRoutingStockQueryDODTO>
    {
        public RptRoutingStockQueryDOController()
            : base(new RptRoutingStockQueryDOAppService()) { }
    }
}
