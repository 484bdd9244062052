/*
 * Serves the PD sheet analysis WS report, relying entirely on the report base and a new
 * RptPDSheetAnalysisWSAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptPDSheetAnalysisWSController : BaseReportController<RptPDSheetAnalysisWSDTO>
    {
        public RptPDSheetAnalysisWSController() : base(new RptPDSheetAnalysisWSAppService()) { }
    }
}
