/*
 * Connects RptSalesAnalysisDTO to BaseReportController by giving the base a new
 * RptSalesAnalysisAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptSalesAnalysisController : BaseReportController<RptSalesAnalysisDTO>
    {
        public RptSalesAnalysisController()
            : base(new RptSalesAnalysisAppService())
        {

        }
      }
}
