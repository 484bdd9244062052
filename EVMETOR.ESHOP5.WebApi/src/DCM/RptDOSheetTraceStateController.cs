/*
 * Exposes the DO sheet trace-state report through inherited BaseReportController endpoints, backed
 * by a new RptDOSheetTraceStateAppService instance.
 */
using EVMETOR.ESHOP5.Application.DCM;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDOSheetTraceStateController : BaseReportController<RptDOSheetTraceStateDTO>
   {
        public RptDOSheetTraceStateController()
            : base(new RptDOSheetTraceStateAppService())
        {
        }
    }
}
