/*
 * Binds RptSalesMonthAnalysisBrandDTO to BaseReportController through a new
 * RptSalesMonthAnalysisBrandAppService, and inherits everything else.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSalesMonthAnalysisBrandController : BaseReportController<RptSalesMonthAnalysisBrandDTO>
    {
        public RptSalesMonthAnalysisBrandController()
            : base(new RptSalesMonthAnalysisBrandAppService())
        {

        }
    }
}
