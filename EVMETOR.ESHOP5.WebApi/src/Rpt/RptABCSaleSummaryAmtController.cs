using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// ABC sales summary report ranked by amount; paging, totals and export come from
    /// BaseReportController.
    /// </summary>
    public class RptABCSaleSummaryAmtController : BaseReportController<RptABCSaleSummaryAmtDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptABCSaleSummaryAmtController"/> class. 
        /// </summary> 
        public RptABCSaleSummaryAmtController() : base(new RptABCSaleSummaryAmtAppService())
        { }

    }
}
