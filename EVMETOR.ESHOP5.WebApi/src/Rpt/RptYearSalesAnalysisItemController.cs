/*
 * Pairs RptYearSalesAnalysisItemDTO with BaseGroupReportController and passes the base a new
 * RptYearSalesAnalysisItemAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptYearSalesAnalysisItemController : BaseGroupReportController<RptYearSalesAnalysisItemDTO>
    {
        public RptYearSalesAnalysisItemController():
            base(new RptYearSalesAnalysisItemAppService())
        {
        }
    }
}
