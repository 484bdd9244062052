/*
 * Pairs RptPurDimensionAnalysisDTO with BaseReportController, adding no members beyond its
 * constructor.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptPurDimensionAnalysisController : BaseReportController<RptPurDimensionAnalysisDTO>
    {
        /// <summary>
        /// A fresh RptPurDimensionAnalysisAppService is created for each instance and passed to the
        /// base.
        /// </summary>
        public RptPurDimensionAnalysisController()
            : base(new RptPurDimensionAnalysisAppService())
        { }
    }
}
