using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// ABC sales summary report ranked by profit; paging, totals and export come from
    /// BaseReportController.
    /// </summary>
    public class RptABCSaleSummaryProfitController : BaseReportController<RptABCSaleSummaryProfitDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptABCSaleSummaryProfitController"/> class. 
        /// </summary> 
        public RptABCSaleSummaryProfitController() : base(new RptABCSaleSummaryProfitAppService())
        { }

    }
}
