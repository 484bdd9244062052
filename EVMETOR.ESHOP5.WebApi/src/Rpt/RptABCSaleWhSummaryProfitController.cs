using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// ABC sales summary by profit at warehouse level; all endpoints come from
    /// BaseReportController.
    /// </summary>
    public class RptABCSaleWhSummaryProfitController : BaseReportController<RptABCSaleWhSummaryProfitDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptABCSaleWhSummaryProfitController"/> class. 
        /// </summary> 
        public RptABCSaleWhSummaryProfitController() : base(new RptABCSaleWhSummaryProfitAppService())
        { }

    }
}
