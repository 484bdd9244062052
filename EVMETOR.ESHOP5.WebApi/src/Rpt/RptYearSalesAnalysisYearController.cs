/*
 * Uses the item DTO, RptYearSalesAnalysisItemDTO, with the plain BaseReportController, and feeds
 * it through a new RptYearSalesAnalysisYearAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web.Http;


namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptYearSalesAnalysisYearController : BaseReportController<RptYearSalesAnalysisItemDTO>
    {
        public RptYearSalesAnalysisYearController():
            base(new RptYearSalesAnalysisYearAppService())
        { }
    }
}
