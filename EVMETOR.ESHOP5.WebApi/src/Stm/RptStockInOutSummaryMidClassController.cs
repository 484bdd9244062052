/*
 * Exposes the RptStockInOutSummaryMidClass report by passing a new
 * RptStockInOutSummaryMidClassAppService to BaseReportController, typed to
 * RptStockInOutSummaryMidClassDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 进销存汇总表（中类）
    /// </summary>
    public class RptStockInOutSummaryMidClassController : BaseReportController<RptStockInOutSummaryMidClassDTO>
    {
        public RptStockInOutSummaryMidClassController()
            : base(new RptStockInOutSummaryMidClassAppService()) { }
    }
}
