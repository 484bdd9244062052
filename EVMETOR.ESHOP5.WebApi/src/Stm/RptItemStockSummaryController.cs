/*
 * Exposes the RptItemStockSummary report by passing a new RptItemStockSummaryAppService to
 * BaseReportController, typed to RptItemStockSummaryDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 商品库存汇总
    /// </summary>
    public class RptItemStockSummaryController : BaseReportController<RptItemStockSummaryDTO>
    {
        public RptItemStockSummaryController()
            : base(new RptItemStockSummaryAppService()) { }
    }
}
