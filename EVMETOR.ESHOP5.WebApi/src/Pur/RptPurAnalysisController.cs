/*
 * Binds RptPurAnalysisDTO to BaseReportController; all behavior past construction is inherited.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptPurAnalysisController : BaseReportController<RptPurAnalysisDTO>
    {
        /// <summary>
        /// Every instance builds its own RptPurAnalysisAppService and hands it to the base.
        /// </summary>
        public RptPurAnalysisController()
            : base(new RptPurAnalysisAppService())
        { }
    }
}
