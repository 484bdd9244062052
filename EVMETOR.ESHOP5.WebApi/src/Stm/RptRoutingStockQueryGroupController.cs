/*
 * Exposes the RptRoutingStockQueryGroup report by passing a new
 * RptRoutingStockQueryGroupAppService to BaseReportController, typed to
 * RptRoutingStockQueryGroupDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 张/线路库存查询表
    /// </summary>
    public class RptRoutingStockQueryGroupController : BaseReportController<RptRoutingStockQueryGroupDTO>
    {
        public RptRoutingStockQueryGroupController()
            : base(new RptRoutingStockQueryGroupAppService()) { }
    }
}
