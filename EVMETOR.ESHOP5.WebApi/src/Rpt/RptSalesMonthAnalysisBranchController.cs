/*
 * Binds RptSalesMonthAnalysisBranchDTO to BaseReportController through a new
 * RptSalesMonthAnalysisBranchAppService, and inherits everything else.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptSalesMonthAnalysisBranchController : BaseReportController<RptSalesMonthAnalysisBranchDTO>
    {
        public RptSalesMonthAnalysisBranchController() :
            base(new RptSalesMonthAnalysisBranchAppService())
        { }

    }
}
