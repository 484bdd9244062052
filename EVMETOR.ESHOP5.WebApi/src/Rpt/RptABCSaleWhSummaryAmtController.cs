using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// ABC sales summary by amount at warehouse level; all endpoints come from
    /// BaseReportController.
    /// </summary>
    public class RptABCSaleWhSummaryAmtController : BaseReportController<RptABCSaleWhSummaryAmtDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptABCSaleWhSummaryAmtController"/> class. 
        /// </summary> 
        public RptABCSaleWhSummaryAmtController() : base(new RptABCSaleWhSummaryAmtAppService())
        { }

    }
}
