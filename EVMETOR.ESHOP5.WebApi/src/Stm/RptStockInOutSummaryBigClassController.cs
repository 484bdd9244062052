/*
 * Exposes the RptStockInOutSummaryBigClass report by passing a new
 * RptStockInOutSummaryBigClassAppService to BaseReportController, typed to
 * RptStockInOutSummaryBigClassDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 进销存汇总表（大类）
    /// </summary>
    public class RptStockInOutSummaryBigClassController : BaseReportController<RptStockInOutSummaryBigClassDTO>
    {
        public RptStockInOutSummaryBigClassController()
            : base(new RptStockInOutSummaryBigClassAppService()) { }
    }
}
