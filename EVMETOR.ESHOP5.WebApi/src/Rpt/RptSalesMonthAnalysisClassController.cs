/*
 * Binds RptSalesMonthAnalysisClassDTO to BaseReportController through a new
 * RptSalesMonthAnalysisClassAppService, and inherits everything else.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSalesMonthAnalysisClassController : BaseReportController<RptSalesMonthAnalysisClassDTO>
    {
        public RptSalesMonthAnalysisClassController() :
            base(new RptSalesMonthAnalysisClassAppService())
        { }
    }
}
