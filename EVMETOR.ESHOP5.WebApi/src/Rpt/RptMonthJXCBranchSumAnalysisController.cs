using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 6.3.1月进销存门店汇总统计分析
    /// </summary>
    public class RptMonthJXCBranchSumAnalysisController : BaseReportController<RptMonthJXCBranchSumAnalysisDTO>
    {
        /// <summary> 
        /// 初始化<see cref="RptMonthJXCBranchSumAnalysisController"/> class. 
        /// </summary> 
        public RptMonthJXCBranchSumAnalysisController() : base(new RptMonthJXCBranchSumAnalysisAppService())
        { }
    }
}
