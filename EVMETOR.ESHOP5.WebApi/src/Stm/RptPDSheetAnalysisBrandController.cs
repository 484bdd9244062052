/*
 * Serves the PD sheet analysis by brand report; the report base handles all requests through
 * RptPDSheetAnalysisBrandAppService.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptPDSheetAnalysisBrandController : BaseReportController<RptPDSheetAnalysisBrandDTO>
    {
        public RptPDSheetAnalysisBrandController() : base(new RptPDSheetAnalysisBrandAppService()) { }
    }
}
