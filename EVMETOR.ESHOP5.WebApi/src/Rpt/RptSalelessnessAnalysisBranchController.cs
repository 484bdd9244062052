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
    public class RptSalelessnessAnalysisBranchController : BaseReportController<RptSalelessnessAnalysisBranchDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RptSalelessnessAnalysisBranchController"/> class.
        /// </summary>
        public RptSalelessnessAnalysisBranchController() : base(new RptSalelessnessAnalysisBranchAppService())
        { }
    }
}
