/*
 * Serves the IO sheet analysis WS report, leaving request handling to the report base and a new
 * RptIOSheetAnalysisWSAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptIOSheetAnalysisWSController : BaseReportController<RptIOSheetAnalysisWSDTO>
    {
        public RptIOSheetAnalysisWSController() : base(new RptIOSheetAnalysisWSAppService()) { }
    }
}
