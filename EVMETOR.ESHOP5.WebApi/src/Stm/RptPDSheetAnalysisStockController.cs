/*
 * Exposes the RptPDSheetAnalysisStock report by passing a new RptPDSheetAnalysisStockAppService to
 * BaseReportController, typed to RptPDSheetAnalysisStockDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// PD单分析库存表
    /// </summary>
    public class RptPDSheetAnalysisStockController : BaseReportController<RptPDSheetAnalysisStockDTO>
    {
        public RptPDSheetAnalysisStockController()
            : base(new RptPDSheetAnalysisStockAppService()) { }
    }
}
