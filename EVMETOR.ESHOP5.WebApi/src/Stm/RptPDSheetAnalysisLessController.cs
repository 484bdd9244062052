/*
 * Serves the PD sheet analysis Less report, without overrides, passing a new
 * RptPDSheetAnalysisLessAppService to the shared base.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptPDSheetAnalysisLessController : BaseReportController<RptPDSheetAnalysisLessDTO>
    {
        public RptPDSheetAnalysisLessController() : base(new RptPDSheetAnalysisLessAppService()) { }

    }
}
