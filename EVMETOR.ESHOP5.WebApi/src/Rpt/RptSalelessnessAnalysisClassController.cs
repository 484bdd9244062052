using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 滞销分析控制器
    /// </summary>
    public class RptSalelessnessAnalysisClassController : BaseReportController<RptSalelessnessAnalysisClassDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RptSalelessnessAnalysisClassController"/> class.
        /// </summary>
        public RptSalelessnessAnalysisClassController() : base(new RptSalelessnessAnalysisClassAppService())
        { }
    }
}
