/*
 * Exposes the RptBranchStockQuery report by passing a new RptBranchStockQueryAppService to
 * BaseReportController, typed to RptBranchStockQueryDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 店铺库存查询
    /// </summary>
    public class RptBranchStockQueryController : BaseReportController<RptBranchStockQueryDTO>
    {
        public RptBranchStockQueryController()
            : base(new RptBranchStockQueryAppService()) { }
    }
}
