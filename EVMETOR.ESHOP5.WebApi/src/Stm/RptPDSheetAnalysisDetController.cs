/*
 * Serves the PD sheet analysis Det report; all endpoints are inherited and run on a new
 * RptPDSheetAnalysisDetAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptPDSheetAnalysisDetController : BaseReportController<RptPDSheetAnalysisDetDTO>
    {
        public RptPDSheetAnalysisDetController() : base(new RptPDSheetAnalysisDetAppService()) { }
    }
}
