/*
 * Ties RptSaleSummaryClassDTO to BaseReportController and passes the base a new
 * RptSaleSummaryClassAppService. All other behavior comes from the base.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSaleSummaryClassController : BaseReportController<RptSaleSummaryClassDTO>
    {
        public RptSaleSummaryClassController()
            : base(new RptSaleSummaryClassAppService())
        { }
    }
}
