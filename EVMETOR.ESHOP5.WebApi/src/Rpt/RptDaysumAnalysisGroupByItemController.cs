using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Daily summary analysis grouped by item; it uses the shared RptDaysumAnalysisDTO row type.
    /// </summary>
    public class RptDaysumAnalysisGroupByItemController : BaseReportController<RptDaysumAnalysisDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptDaysumAnalysisGroupByItemController"/> class. 
        /// </summary> 
        public RptDaysumAnalysisGroupByItemController() : base(new RptDaysumAnalysisGroupByItemAppService())
        { }
    }
}
